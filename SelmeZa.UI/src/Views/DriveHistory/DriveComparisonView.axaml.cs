/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Input;
using SelmeZa.UI.Controls;

namespace SelmeZa.UI.Views.DriveHistory;

public partial class DriveComparisonView : UserControl
{
    public DriveComparisonView()
    {
        InitializeComponent();
    }
}
