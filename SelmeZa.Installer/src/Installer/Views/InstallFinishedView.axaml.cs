/*
 * Shows the screen after a successful install, whose view model exposes a command that starts the
 * installed application's executable through an elevated process start and then shuts the
 * installer down with exit code 0.
 */
using Avalonia.Controls;
using SelmeZa.Installer.Helpers;
using SelmeZa.Installer.Services;
using SelmeZa.Installer.ViewModels;

namespace SelmeZa.Installer.Views;

public partial class InstallFinishedView : UserControl
{
    public InstallFinishedView()
    {
        InitializeComponent();
        DataContext = new InstallFinishedViewModel();
    }
}

public class InstallFinishedViewModel : ViewModelBase
{
    /// <summary>
    /// The command is created on first read and the same instance is returned afterwards.
    /// </summary>
    public System.Windows.Input.ICommand LaunchAppCommand => _launchAppCommand ??= new RelayCommand(LaunchApp, null);
    private System.Windows.Input.ICommand? _launchAppCommand;

    private void LaunchApp()
    {
        Log("Try start UI app.");
        var appMainExe = ServicesProvider.DirectoriesService.Value.GetApplicationExecutablePath();
        ServicesProvider.ProcessHelperService.Value.StartElevatedProcess(appMainExe, "");
        
        Log("Main app is starting... Exit the installer");
        // Shutdown follows directly after the start call, so the installer exits without waiting
        // for the launched application.
        ServicesProvider.ApplicationShutdownService.Value.Shutdown(0); 
    }
}
