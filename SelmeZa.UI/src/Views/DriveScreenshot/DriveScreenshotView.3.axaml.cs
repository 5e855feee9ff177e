/*
 * Registers the screenshot view with the skin manager, then loads its markup-defined control tree.
 */
using SelmeZa.UI.Helpers.Skins;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace SelmeZa.UI.Views.DriveScreenshot;

public partial class DriveScreenshotView : UserControl
{
    public DriveScreenshotView()
    {
        SkinManager.RegisterView(this);
        InitializeComponent();
    }
}
