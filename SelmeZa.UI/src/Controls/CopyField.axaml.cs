/*
 * Shows a text value the user can copy: the bindable Text styled property holds it, and the copy
 * click handler sends its current value to the clipboard through DesktopAppHelper.
 */
using Avalonia;
using Avalonia.Controls;
using SelmeZa.Common.Properties;
using SelmeZa.UI.Controls.Buttons;
using SelmeZa.UI.Helpers;

namespace SelmeZa.UI.Controls;

public partial class CopyField : UserControl
{
    public static readonly StyledProperty<string> TextProperty =
        AvaloniaProperty.Register<CopyField,string>(
            nameof(Text));

    public string Text
    {
        get => GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
    
    public CopyField()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// This is async void because it is an event handler, so the try keeps a clipboard exception
    /// from escaping to the UI thread.
    /// </summary>
    private async void OnCopyClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        try
        {
            await DesktopAppHelper.SetToClipboardTextAsync(Text);
        }
        catch (Exception)
        {
        }
    }
}
