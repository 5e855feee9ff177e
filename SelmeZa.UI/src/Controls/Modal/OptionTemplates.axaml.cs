using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace SelmeZa.UI.Controls.Modal;

/// <summary>
/// The option popups of the Clone, Restore and Erase screens (ProcessOptionTemplateMap's keys).
/// </summary>
public partial class OptionTemplates : ResourceDictionary
{
    public OptionTemplates()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
