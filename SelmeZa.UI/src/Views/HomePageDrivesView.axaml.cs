/*
 * Code-behind for a user control that only loads its markup through InitializeComponent.
 */
using Avalonia.Controls;

namespace SelmeZa.UI.Views;

public partial class HomePageDrivesView : UserControl
{
    public HomePageDrivesView()
    {
        InitializeComponent();
    }
}
