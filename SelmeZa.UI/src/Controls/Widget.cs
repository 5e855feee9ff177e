using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;

namespace SelmeZa.UI.Controls;

/// <summary>
/// A dashboard panel: a header with its tooltip and a maximize button (IconClickCommand) above
/// the content. Its look is the Widget control theme.
/// </summary>
public class Widget : ContentControl
{
    public static readonly StyledProperty<string?> HeaderProperty =
        AvaloniaProperty.Register<Widget, string?>(nameof(Header));

    public static readonly StyledProperty<string?> HeaderToolTipProperty =
        AvaloniaProperty.Register<Widget, string?>(nameof(HeaderToolTip));

    public static readonly StyledProperty<ICommand?> IconClickCommandProperty =
        AvaloniaProperty.Register<Widget, ICommand?>(nameof(IconClickCommand));

    public string? Header
    {
        get => GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    public string? HeaderToolTip
    {
        get => GetValue(HeaderToolTipProperty);
        set => SetValue(HeaderToolTipProperty, value);
    }

    public ICommand? IconClickCommand
    {
        get => GetValue(IconClickCommandProperty);
        set => SetValue(IconClickCommandProperty, value);
    }
}
