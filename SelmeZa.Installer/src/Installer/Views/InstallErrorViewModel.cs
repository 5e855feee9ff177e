/*
 * Backs the install error screen with a retry command created on first access. Retrying awaits the
 * uninstall service call before navigating to the install-in-progress view, so navigation only
 * follows an uninstall that completed without throwing.
 */
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using SelmeZa.Installer.Helpers;
using SelmeZa.Installer.Services;
using SelmeZa.Installer.ViewModels;

namespace SelmeZa.Installer.Views;

public class InstallErrorViewModel : ViewModelBase
{
    private ICommand? __RetryCommand;
    public ICommand RetryCommand => __RetryCommand ??= new AsyncRelayCommand(RetryInstall);

    private async Task RetryInstall(CancellationToken cancellationToken)
    {
        await ServicesProvider.UninstallService.Value.Uninstall(true, false, string.Empty);        
        NavigationService.NavigateToInstallInProgress();
    }
}
