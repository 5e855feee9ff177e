/*
 * A Button drawn with the Button theme that reports a baseline offset on each measure, so it can
 * line up with the text around it.
 */
using Avalonia;
using Avalonia.Controls;
using System;
using Avalonia.VisualTree;
using System.Linq;

namespace SelmeZa.UI.Controls.Buttons;

public class InlineLinkButton : Button
{
	protected override Type StyleKeyOverride => typeof(Button);

	protected override Size MeasureOverride(Size availableSize)
	{
		var size = base.MeasureOverride(availableSize);

		var textBlock = this.GetVisualDescendants().OfType<TextBlock>().FirstOrDefault();
		// Without a TextBlock inside the button, no baseline is set.
		if (textBlock is not null)
			TextBlock.SetBaselineOffset(this, Padding.Top + textBlock.Padding.Top + textBlock.TextLayout.Baseline);

		return size;
	}
}
