/*
 * Runs the uninstall screen. It offers reasons to pick and checks that no app process is running.
 * It then passes the chosen reasons and the user-data choice to the uninstall service, and ends
 * the process on success. When the app is started to continue an uninstall, the constructor skips
 * the reason list and begins uninstalling at once, using the flag from the startup arguments.
 * Cancelling ends the whole process rather than navigating away.
 */
using SelmeZa.Installer.Controls.Popups;
using SelmeZa.Installer.Helpers;
using SelmeZa.Installer.Services;
using SelmeZa.Installer.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SelmeZa.Installer.Views;

[SupportedOSPlatform("windows")]
public class UninstallViewModel : ViewModelBase
{
    private ICommand __UninstallCommand;
    private ICommand __CancelCommand;
    public ObservableCollection<UninstallReason> UninstallReasons { get; set; }

    private bool __RemoveUserData;
    public bool RemoveUserData
    {
        get { return __RemoveUserData; }
        set { SetField(ref __RemoveUserData, value); }
    }
    private bool __IsUninstalling;
    public bool IsUninstalling
    {
        get { return __IsUninstalling; }
        set { SetField(ref __IsUninstalling, value); }
    }
    /// <summary>
    /// The command is created on first use and can run only while no uninstall is in progress.
    /// </summary>
    public ICommand UninstallCommand => __UninstallCommand ?? (__UninstallCommand = new AsyncRelayCommand(Uninstall, () => !IsUninstalling));

    public ICommand CancelCommand => __CancelCommand ?? (__CancelCommand = new RelayCommand(Cancel));


    public UninstallViewModel()
    {
        // On this path UninstallReasons stays null, which Uninstall treats as an empty list. The
        // uninstall task is started without being awaited.
        if (StartupArguments.ContinueUninstall)
        {
            RemoveUserData = StartupArguments.RemoveUserData;
            Uninstall(CancellationToken.None);
            return;
        }

        UninstallReasons = new ObservableCollection<UninstallReason>()
        {
            new UninstallReason()
                {
                    Reason = "The app lacks the features I need",
                    IsSelected = false
                },
            new UninstallReason()
            {
                Reason = "The app is difficult to use or navigate",
                IsSelected = false

            },
            new UninstallReason()
            {
                Reason = "I no longer use the app",
                IsSelected = false
            },
            new UninstallReason()
            {
                Reason = "The app is slow or unresponsive",
                IsSelected = false
            },
            new UninstallReason()
            {
                Reason = "The app crashes frequently",
                IsSelected = false
            },
            new UninstallReason()
            {
                Reason = "Other",
                IsSelected = false
            }
        };
    }


    private async Task Uninstall(CancellationToken arg)
    {
        // Set before the process check so the command's guard blocks a second run. Every early
        // exit and failure clears it again.
        IsUninstalling = true;
        Log("Start app uninstall");

        if (!await EnsureNoRunningProcesses())
        {
            IsUninstalling = false;
            return;
        }
        var uninstallService = ServicesProvider.UninstallService.Value;
        var selectedReasons = (UninstallReasons ?? new ObservableCollection<UninstallReason>())
                               .Where(x => x.IsSelected)
                               .Select(r => r.Reason);

        // Selected reasons are joined with " | ". For example, picking the fifth and last entries
        // gives "The app crashes frequently | Other". With nothing selected, the string is empty.
        string reasons = string.Join(" | ", selectedReasons).TrimEnd();

        var isOk = await uninstallService.Uninstall(false, RemoveUserData, reasons);

        // Only a true result ends the process, with exit code 0. A false result is logged and
        // leaves the screen open for another attempt.
        if (isOk)
        {
            IsUninstalling = false;
            System.Environment.Exit(0);
        }
        else
        {
            Log($"Failed to uninstall app.");
        }

        IsUninstalling = false;
    }

    /// <summary>
    /// Returns true only when no app process is running. Otherwise it shows a popup and returns
    /// false whatever the choice. A No result also logs the decision and exits through Cancel.
    /// </summary>
    private async Task<bool> EnsureNoRunningProcesses()
    {
        var runningProcessesService = ServicesProvider.RunningProcessesService.Value;

        if (!runningProcessesService.HasAnyRunningProcesses())
        {
            return true;
        }

        InformationPopupViewModel vm = new InformationPopupViewModel("SelmeZa can't be uninstalled while it's running. Please close the app and try again. If it won't close, end the process in Task Manager.");

        var popup = new PopupBuilder()
            .WithCaption("SelmeZa uninstall")
            .WithPrimaryButtonName("OK")
            .WithSecondaryButtonName("Cancel")
            .WithInnerTemplateName("InformationPopupTemplate")
            .WithViewModel(vm)
            .BuildActionPopup<InformationPopupViewModel>();

        var dialogService = ServicesProvider.DialogService.Value;
        var result = await dialogService.ShowDialog(popup);
        dialogService.CloseDialog();

        if (result.Result != Models.DialogResult.No)
        {
            return false;
        }

        Log("Cancel decision. Running processes detected.");
        Cancel();
        return false;
    }

    /// <summary>
    /// Exits with code 0 at once, whether or not an uninstall was started.
    /// </summary>
    private void Cancel()
    {
        System.Environment.Exit(0);
    }
}

/// <summary>
/// One reason entry. Uninstall sends the Reason text of each entry whose IsSelected is true.
/// </summary>
public class UninstallReason
{
    public string Reason { get; set; }
    public bool IsSelected { get; set; }
}
