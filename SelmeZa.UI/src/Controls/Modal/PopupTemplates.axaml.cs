using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace SelmeZa.UI.Controls.Modal;

/// <summary>
/// The inner contents of the information, loading and guide popups, by template name.
/// </summary>
public partial class PopupTemplates : ResourceDictionary
{
    public PopupTemplates()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
