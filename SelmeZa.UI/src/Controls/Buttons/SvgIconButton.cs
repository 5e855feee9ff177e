/*
 * An icon button whose click can briefly replace its tooltip with a notice showing the
 * ClickFeedback text, then restore the tooltip it had before. Each click bumps a generation
 * counter, so when clicks overlap only the latest delay ends the notice. Leaving the pointer ends
 * the notice at once and also bumps the counter, so any pending delay finishes without doing
 * anything.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using System.Threading.Tasks;


namespace SelmeZa.UI.Controls.Buttons;

public class SvgIconButton : Button
{
	public static readonly StyledProperty<Icon>
		IconProperty = AvaloniaProperty.Register<SvgIconButton, Icon>(nameof(Icon), Icon.Backup);

	public static readonly StyledProperty<double>
		IconWidthProperty = AvaloniaProperty.Register<SvgIconButton, double>(nameof(IconWidth));

	public static readonly StyledProperty<double>
		IconHeightProperty = AvaloniaProperty.Register<SvgIconButton, double>(nameof(IconHeight));

	public static readonly StyledProperty<string?>
		ClickFeedbackProperty = AvaloniaProperty.Register<
			SvgIconButton,
			string?
		>(nameof(ClickFeedback));

	/// <summary>
	/// Holds the tooltip saved before the first notice and restored when the notice ends.
	/// </summary>
	private object? __OwnTooltip;
	private bool __IsShowingClickFeedback;
	private int __ClickFeedbackGeneration;

	public double IconHeight
	{
		get => GetValue(IconHeightProperty);
		set => SetValue(IconHeightProperty, value);
	}

	public double IconWidth
	{
		get => GetValue(IconWidthProperty);
		set => SetValue(IconWidthProperty, value);
	}

	public Icon Icon
	{
		get => GetValue(IconProperty);
		set => SetValue(IconProperty, value);
	}

	public string? ClickFeedback
	{
		get => GetValue(ClickFeedbackProperty);
		set => SetValue(ClickFeedbackProperty, value);
	}

	protected override void OnClick()
	{
		base.OnClick();
		ShowClickFeedback();
	}

	private async void ShowClickFeedback()
	{
		if (!ClickFeedback.HasText())
			return;

		// Only the first of several overlapping clicks saves the tooltip, so the notice itself is
		// never saved as the original.
		if (!__IsShowingClickFeedback)
		{
			__OwnTooltip = ToolTip.GetTip(this);
			__IsShowingClickFeedback = true;
		}

		var generation = ++__ClickFeedbackGeneration;
		// Closes the tooltip first so the new tip is opened afresh.
		ToolTip.SetIsOpen(this, false);
		ToolTip.SetTip(this, new CopiedNoticeContent { Text = ClickFeedback });
		ToolTip.SetIsOpen(this, true);
		await Task.Delay(CopiedNoticeContent.ShowDuration);

		if (generation != __ClickFeedbackGeneration)
			return;

		EndClickFeedback();
	}

	protected override void OnPointerExited(PointerEventArgs e)
	{
		base.OnPointerExited(e);
		EndClickFeedback();
	}

	private void EndClickFeedback()
	{
		if (!__IsShowingClickFeedback)
			return;

		__ClickFeedbackGeneration++;
		__IsShowingClickFeedback = false;
		ToolTip.SetIsOpen(this, false);
		ToolTip.SetTip(this, __OwnTooltip);
	}
}
