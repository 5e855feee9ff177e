/*
 * Shows the install error screen and gives it its own new InstallErrorViewModel.
 */
using Avalonia.Controls;

namespace SelmeZa.Installer.Views;

public partial class InstallErrorView : UserControl
{
    public InstallErrorView()
    {
        InitializeComponent();
        DataContext = new InstallErrorViewModel();
    }
}
