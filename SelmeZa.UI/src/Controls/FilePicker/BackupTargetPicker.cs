using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using SelmeZa.Common;

namespace SelmeZa.UI.Controls.FilePicker;

/// <summary>
/// The target column of the Backup screen: the chosen image file with a button for the file
/// dialog, the format (raw, zip, zstd) and the split size. Its DataContext is a
/// <see cref="BackupTargetPickerViewModel"/>.
/// </summary>
public class BackupTargetPicker : FilePicker
{
    public BackupTargetPicker()
    {
        var path = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 260, VerticalAlignment = VerticalAlignment.Center };
        path.Bind(TextBlock.TextProperty, new Binding(nameof(BackupTargetPickerViewModel.ChosenFilePath)));
        var browse = new Button { Content = "...", Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, Name = "BrowseButton" };
        browse.Bind(Button.CommandProperty, new Binding(nameof(BackupTargetPickerViewModel.SelectFileCommand)));
        browse.CommandParameter = this;

        var fileRow = new DockPanel();
        DockPanel.SetDock(browse, Dock.Right);
        fileRow.Children.Add(browse);
        fileRow.Children.Add(path);

        var formats = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        formats.Children.Add(FormatButton("RAW", nameof(BackupTargetPickerViewModel.IsRaw), "Backup_Raw_Tooltip"));
        formats.Children.Add(FormatButton("ZIP", nameof(BackupTargetPickerViewModel.IsZip), "Backup_Zip_Tooltip"));
        formats.Children.Add(FormatButton("ZSTD", nameof(BackupTargetPickerViewModel.IsZstd), "Backup_Zstd_Tooltip"));

        // Zstd output is never split, so the split choice is off for it.
        var split = new CheckBox { Content = Str.Get("Backup_SplitToFiles"), Name = "SplitCheckBox", VerticalAlignment = VerticalAlignment.Center };
        split.Bind(ToggleButton.IsCheckedProperty, new Binding(nameof(BackupTargetPickerViewModel.IsSplit)) { Mode = BindingMode.TwoWay });
        split.Bind(IsEnabledProperty, new Binding("!" + nameof(BackupTargetPickerViewModel.IsZstd)));
        split.Bind(ToolTip.TipProperty, new Binding(nameof(BackupTargetPickerViewModel.SplitTooltip)));
        var splitSize = new TextBox { Width = 70, Name = "SplitSizeBox", VerticalAlignment = VerticalAlignment.Center };
        splitSize.Bind(TextBox.TextProperty, new Binding(nameof(BackupTargetPickerViewModel.SplitSize)) { Mode = BindingMode.TwoWay });
        splitSize.Bind(IsEnabledProperty, new Binding(nameof(BackupTargetPickerViewModel.IsSplit)));
        ToolTip.SetTip(splitSize, Str.Get("Backup_SplitSize_Tooltip"));
        // A size below 1 is put back by the view model while the box writes it, so the box shows
        // the kept value again once the user leaves it.
        splitSize.LostFocus += (_, _) => splitSize.Text = (DataContext as BackupTargetPickerViewModel)?.SplitSize.ToString();
        var suffix = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        suffix.Bind(TextBlock.TextProperty, new Binding(nameof(BackupTargetPickerViewModel.SplitSizeSuffix)));
        var splitRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { split, splitSize, suffix } };

        Content = new Border
        {
            Padding = new Thickness(12, 8),
            Margin = new Thickness(4),
            MinWidth = 260,
            CornerRadius = new CornerRadius(6),
            BorderThickness = new Thickness(2),
            BorderBrush = Brushes.DodgerBlue,
            Child = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    fileRow,
                    new TextBlock { Text = Str.Get("Backup_BackupFormat"), Opacity = 0.7 },
                    formats,
                    splitRow,
                },
            },
        };
    }

    private static RadioButton FormatButton(string text, string property, string toolTipKey)
    {
        var button = new RadioButton { Content = text, GroupName = "BackupFormat", Name = property + "Button" };
        button.Bind(ToggleButton.IsCheckedProperty, new Binding(property) { Mode = BindingMode.TwoWay });
        ToolTip.SetTip(button, Str.Get(toolTipKey));
        return button;
    }
}
