/*
 * Code-behind whose constructor loads the drive-letters banner's XAML layout.
 */
using Avalonia;
using Avalonia.Controls;

namespace SelmeZa.UI.Controls.Banners;

public partial class DriveLettersNote : UserControl
{
    public DriveLettersNote()
    {
        InitializeComponent();
    }
}
