/*
 * Builds one row of the drive list in code: a four-column grid whose cells bind to the row's data
 * context. The name and result cells bind directly. The drive-letter and serial cells each stack a
 * selectable value, a non-selectable copy and two hatched overlays, all switched by one boolean
 * mask property. Flipping that property changes which text shows and which layer takes pointer
 * input. BuildDriveRow calls the cell builders, and BuildMask gets its brushes through
 * FindStaticBrush.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using SelmeZa.UI.Controls;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views;

public partial class DrivePageView : ViewBase
{
	/// <summary>
	/// The bindings name paths with no source, so they resolve against whatever DataContext the
	/// returned grid inherits.
	/// </summary>
	private Control BuildDriveRow()
	{
		// Star widths 2:3:3:1 split the row width as 2/9, 3/9, 3/9 and 1/9 across the name, drive,
		// serial and result columns.
		var row = new Grid
		{
			ColumnDefinitions = new ColumnDefinitions
			{
				new ColumnDefinition(2, GridUnitType.Star),
				new ColumnDefinition(3, GridUnitType.Star),
				new ColumnDefinition(3, GridUnitType.Star),
				new ColumnDefinition(1, GridUnitType.Star)
			}
		};
		row.Classes.Add("farmRow");

		// No column is set, so the name stays in column 0.
		var name = new Text { HorizontalAlignment = HorizontalAlignment.Left };
		name.Classes.Add("farmName");
		name.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
		name.Bind(ToolTip.TipProperty, new Binding("ToolTipWithTemplate"));
		row.Children.Add(name);

		row.Children.Add(BuildMaskedCell(1, "MaskDrives", "DriveLetterWithColon"));
		row.Children.Add(BuildMaskedCell(2, "MaskSerials", "SerialNumber"));
		row.Children.Add(BuildResultCell());

		return row;
	}

	private Grid BuildMaskedCell(int column, string maskPath, string valuePath)
	{
		var cell = new Grid
		{
			HorizontalAlignment = HorizontalAlignment.Left,
			VerticalAlignment = VerticalAlignment.Center
		};
		Grid.SetColumn(cell, column);

		var value = new SelectableTextBlock();
		value.Classes.Add("capabilityValue");
		value.Classes.Add("farmValue");
		// The "!" prefix negates the bound value, so this text shows only when the mask flag is
		// false. The copy below shows only when it is true, so exactly one of the two is visible.
		value.Bind(Visual.IsVisibleProperty, new Binding("!" + maskPath));
		value.Bind(TextBlock.TextProperty, new Binding(valuePath));
		cell.Children.Add(value);

		// Not hit-testable, so the masked copy cannot be selected or clicked.
		var decoy = new Text { IsHitTestVisible = false };
		decoy.Classes.Add("capabilityValue");
		decoy.Classes.Add("serialDecoy");
		decoy.BindClass("masked", new Binding(maskPath), null);
		decoy.Bind(Visual.IsVisibleProperty, new Binding(maskPath));
		decoy.Bind(TextBlock.TextProperty, new Binding(valuePath));
		cell.Children.Add(decoy);

		// Grid children overlap in order, so both overlays sit above the text. Only the first one
		// can take input, and only while masked.
		cell.Children.Add(BuildMask("SerialMaskHatchLightBrush", maskPath, true));
		cell.Children.Add(BuildMask("SerialMaskHatchIndigoBrush", maskPath, false));

		return cell;
	}

	private Border BuildMask(string brushKey, string maskPath, bool hitTestFollowsMask)
	{
		var mask = new Border { Background = FindStaticBrush(brushKey) };
		mask.Classes.Add("serialMask");
		mask.BindClass("masked", new Binding(maskPath), null);

		if (hitTestFollowsMask)
		{
			// While unmasked, pointer input passes through this layer to the selectable text
			// beneath.
			mask.Bind(InputElement.IsHitTestVisibleProperty, new Binding(maskPath));
		}
		else
		{
			mask.IsHitTestVisible = false;
		}

		return mask;
	}

	private StackPanel BuildResultCell()
	{
		var result = new StackPanel
		{
			HorizontalAlignment = HorizontalAlignment.Right,
			VerticalAlignment = VerticalAlignment.Center,
			Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
			Orientation = Orientation.Horizontal,
			Spacing = 6
		};
		Grid.SetColumn(result, 3);
		result.Classes.Add("farmResult");
		result.BindClass("mismatch", new Binding("DecoyWarn"), null);
		result.Bind(ToolTip.TipProperty, new Binding("ToolTip"));

		var icon = new Viewbox
		{
			Width = 12,
			Height = 12,
			VerticalAlignment = VerticalAlignment.Center
		};
		// IsNotNull hides the icon whenever Icon is null.
		icon.Bind(Visual.IsVisibleProperty, new Binding("Icon") { Converter = ObjectConverters.IsNotNull });

		// The Viewbox scales this 24x24 canvas down to 12x12, which also halves the drawn stroke.
		var canvas = new Canvas { Width = 24, Height = 24 };
		var glyph = new Path
		{
			StrokeJoin = PenLineJoin.Round,
			StrokeLineCap = PenLineCap.Round,
			StrokeThickness = 2.5
		};
		glyph.Classes.Add("farmResultIcon");
		canvas.Children.Add(glyph);
		icon.Child = canvas;
		result.Children.Add(icon);

		var label = new Text { VerticalAlignment = VerticalAlignment.Center };
		label.Classes.Add("capabilityValue");
		label.Bind(Visual.IsVisibleProperty, new Binding("DecoyWarn"));
		label.Bind(TextBlock.TextProperty, new Binding("Text"));
		result.Children.Add(label);

		return result;
	}

	/// <summary>
	/// Looks in this view's resource scope first, then in the application's. A missing key or a
	/// non-brush value gives null.
	/// </summary>
	private IBrush? FindStaticBrush(string key) =>
		(this.TryFindResource(key, out var value) ? value : Application.Current?.FindResource(key)) as IBrush;
}
