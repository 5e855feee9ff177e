using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;

namespace SelmeZa.Installer.Theme;

/// <summary>
/// The installer's look: Fluent with the installer's colours, the popup template and the control
/// themes its own controls need.
/// </summary>
public class MoonAvaloniaTheme : Styles
{
    public static MoonAvaloniaTheme Current { get; private set; }

    public MoonAvaloniaTheme()
    {
        AvaloniaXamlLoader.Load(this);
        Current = this;
    }

    public static void UpdateThemeResources(ThemeVariant themeVariant)
    {
        if (Application.Current is { } application)
        {
            application.RequestedThemeVariant = themeVariant;
        }
    }
}
