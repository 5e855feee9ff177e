using Avalonia;
using Avalonia.Controls;

namespace SelmeZa.UI.Controls.TitleBar;

/// <summary>
/// A caption button; it shows its text content, or else its icon.
/// </summary>
public class TitleBarButton : Button
{
    public static readonly StyledProperty<Icon?> IconProperty =
        AvaloniaProperty.Register<TitleBarButton, Icon?>(nameof(Icon));

    protected override Type StyleKeyOverride => typeof(TitleBarButton);

    public TitleBarButton()
    {
    }

    public TitleBarButton(Icon icon)
    {
        Icon = icon;
    }

    public Icon? Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }
}
