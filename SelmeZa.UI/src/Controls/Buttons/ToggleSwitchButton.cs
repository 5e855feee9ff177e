/*
 * Button carrying a styled IsSelected flag; nothing here changes it on click, so callers or
 * bindings set it.
 */
using Avalonia;
using Avalonia.Controls;


namespace SelmeZa.UI.Controls.Buttons;

public class ToggleSwitchButton : Button
{
	public static readonly StyledProperty<bool>
		IsSelectedProperty = AvaloniaProperty.Register<ToggleSwitchButton, bool>(nameof(IsSelected));

	public bool IsSelected
	{
		get => GetValue(IsSelectedProperty);
		set => SetValue(IsSelectedProperty, value);
	}
}
