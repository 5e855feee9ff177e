/*
 * Starts installation as soon as the view model is built and then navigates to the finished page
 * or the error page, depending on the boolean result.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using SelmeZa.Installer.Services;
using SelmeZa.Installer.ViewModels;

namespace SelmeZa.Installer.Views;

public partial class InstallInProgress : UserControl
{
    public InstallInProgress()
    {
        InitializeComponent();
        
        DataContext = new InstallInProgressViewModel();
    }
}

public class InstallInProgressViewModel : ViewModelBase
{
    public InstallInProgressViewModel()
    {
        // The task is not awaited, so the constructor returns at once while installation
        // continues.
        RunInstall();
    }

    private async Task RunInstall()
    {
        var result = await ServicesProvider.InstallService.Value.Install(false);
        // Only a true result leads to the finished page; false goes to the error page.
        if (result)
        {
            NavigationService.NavigateToInstallFinished();
        }
        else
        {
            NavigationService.NavigateToInstallError();
        }
    }
}
