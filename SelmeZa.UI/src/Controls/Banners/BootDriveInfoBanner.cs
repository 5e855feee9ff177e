/*
 * Builds the boot-drive notice in code: wrapping text, a dismiss button and two link buttons
 * inside an orange-bordered box. The buttons' commands are bound by name against whatever
 * DataContext the banner inherits. If that DataContext has no such commands, the buttons get no
 * command.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using SelmeZa.Common;

namespace SelmeZa.UI.Controls.Banners;

/// <summary>
/// The Clone screen's note when the source is the boot drive; its buttons run the screen's
/// OpenGuide, OpenDownload and DismissInfoBanner commands.
/// </summary>
public class BootDriveInfoBanner : UserControl
{
    public BootDriveInfoBanner()
    {
        var text = new TextBlock { Text = Str.Get("Stats_Unplug_Boot_Drive_Clone"), TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
        var dismiss = new Button { Content = "✕", Classes = { "secondary" } };
        // Bound rather than assigned, so the command is resolved from the DataContext once the
        // banner sits in the Clone screen.
        dismiss.Bind(Button.CommandProperty, new Binding("DismissInfoBannerCommand"));
        // The WinPE guide and its download.
        var guide = new Button { Content = Str.Get("WinPeInfo_AboutHeader"), Classes = { "secondary" } };
        guide.Bind(Button.CommandProperty, new Binding("OpenGuideCommand"));
        var download = new Button { Content = Str.Get("WinPeInfo_Step_DownloadLink"), Classes = { "secondary" } };
        download.Bind(Button.CommandProperty, new Binding("OpenDownloadCommand"));

        // DockPanel docks its children in the order they are added, and the last child fills what
        // is left. So dismiss goes rightmost, the button row sits left of it, and the text takes
        // the remaining width and wraps.
        var row = new DockPanel();
        DockPanel.SetDock(dismiss, Dock.Right);
        row.Children.Add(dismiss);
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Margin = new Thickness(0, 0, 6, 0), Children = { guide, download } };
        DockPanel.SetDock(buttons, Dock.Right);
        row.Children.Add(buttons);
        row.Children.Add(text);
        Content = new Border { Padding = new Thickness(12, 8), CornerRadius = new CornerRadius(6), BorderThickness = new Thickness(1), BorderBrush = Brushes.Orange, Child = row };
    }
}
