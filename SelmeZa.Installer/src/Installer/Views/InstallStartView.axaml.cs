/*
 * Avalonia user control that loads its markup, then binds to its own new InstallStartViewModel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace SelmeZa.Installer.Views;

public partial class InstallStartView : UserControl
{
    public InstallStartView()
    {
        InitializeComponent();
        // Each view instance creates its own view model, so none is shared between views.
        DataContext = new InstallStartViewModel();
    }
}
