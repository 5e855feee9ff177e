using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using SelmeZa.Common;

namespace SelmeZa.UI.Controls.FilePicker;

/// <summary>
/// The source column of the Restore screen: the chosen image file and a button for the file
/// dialog. Its DataContext is a <see cref="RestoreSourcePickerViewModel"/>.
/// </summary>
public class RestoreSourcePicker : FilePicker
{
    public RestoreSourcePicker()
    {
        var path = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 260, VerticalAlignment = VerticalAlignment.Center };
        path.Bind(TextBlock.TextProperty, new Binding(nameof(RestoreSourcePickerViewModel.ChosenFilePath)));
        var size = new TextBlock { Opacity = 0.7 };
        size.Bind(TextBlock.TextProperty, new Binding(nameof(RestoreSourcePickerViewModel.ImageFileSize)) { Converter = new Converters.SizeToHumanReadableZeroEmptyConverter() });
        var browse = new Button { Content = "...", Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, Name = "BrowseButton" };
        browse.Bind(Button.CommandProperty, new Binding(nameof(RestoreSourcePickerViewModel.SelectFileCommand)));
        browse.CommandParameter = this;

        var row = new DockPanel();
        DockPanel.SetDock(browse, Dock.Right);
        row.Children.Add(browse);
        row.Children.Add(new StackPanel { Children = { path, size } });
        Content = new Border
        {
            Padding = new Thickness(12, 8),
            Margin = new Thickness(4),
            MinWidth = 260,
            CornerRadius = new CornerRadius(6),
            BorderThickness = new Thickness(2),
            BorderBrush = Brushes.DodgerBlue,
            Child = row,
        };
    }
}
