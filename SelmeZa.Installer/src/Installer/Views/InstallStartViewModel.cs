/*
 * Drives the installer's start page: it picks the install folder from startup arguments or the
 * application information service, loads the embedded license text in the background, and holds
 * the user's choices for telemetry, the desktop shortcut and the system path. The install command
 * runs three checks in order: running processes, drive availability and free space. Each check
 * runs only if the previous one returned true. When all pass, Install copies the choices into the
 * application settings service and navigates to the progress page. A run started with
 * ContinueInstall or ContinueUninstall skips the checks and calls Install directly from the
 * constructor.
 */
using SelmeZa.Installer.Helpers;
using SelmeZa.Installer.Services;
using SelmeZa.Installer.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using SelmeZa.Installer.Models;
using SelmeZa.Common.Models;
using Avalonia;
using Avalonia.Platform;
using Avalonia.Input;
using System.Security.Claims;
using SelmeZa.Installer.Common;
using SelmeZa.Common.Helpers;
using System.Security.Principal;
using SelmeZa.Common.Extensions;
using System.Windows;
using SelmeZa.Installer.Controls.Popups;
namespace SelmeZa.Installer.Views;

public class InstallStartViewModel : ViewModelBase
{
    /// <summary>
    /// Created lazily by InstallCommand. Its can-execute predicate reads CanInstall, which is why
    /// CanInstall's setter raises RaiseCanExecuteChanged.
    /// </summary>
    private AsyncRelayCommand? __InstallCommand;
    private ICommand? __CancelCommand;
    private string __InstallLocation;
    private bool __CanInstall;
    private string __LicenseText;
    private const string LICENSE_HEADER = "SelmeZa - End User License Agreement (EULA)";

    private bool __EnableTelemetry = true;
    /// <summary>
    /// Read through ServicesProvider on every access, and nothing is stored in this view model.
    /// </summary>
    private ApplicationInformationService __ApplicationInfoService => ServicesProvider.ApplicationInformationService.Value;
    private TelemetryService TelemetryService => ServicesProvider.TelemetryService.Value;

    private bool __CanCreateDesktopShortcut = true;

    private bool  __AddToSystemPath = true;

    public string InstallLocation
    {
        get { return __InstallLocation; }
        set
        {
            __InstallLocation = value;
            SetField(ref __InstallLocation, value);
        }
    }

    public string LicenseHeader => LICENSE_HEADER;

    public string LicenseText
    {
        get => __LicenseText;
        private set => SetField(ref __LicenseText, value);
    }

    public bool EnableTelemetry
    {
        get => __EnableTelemetry;
        set => SetField(ref __EnableTelemetry, value);
    }

    public bool CanCreateDesktopShortcut
    {
        get => __CanCreateDesktopShortcut;
        set => SetField(ref __CanCreateDesktopShortcut, value);
    }

    public bool AddToSystemPath
    {
        get => __AddToSystemPath;
        set => SetField(ref __AddToSystemPath, value);
    }

    public bool CanInstall
    {
        get { return __CanInstall; }
        set
        {
            SetField(ref __CanInstall, value);
            // Without this notification the command keeps reporting its old can-execute state to
            // the bound button.
            InstallCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// The predicate is evaluated each time the command is queried, so the command stays disabled
    /// until CanInstall is true; OnInstall sets it back to true after a failed check so the user
    /// can try again.
    /// </summary>
    public AsyncRelayCommand InstallCommand =>
        __InstallCommand ?? (__InstallCommand = new AsyncRelayCommand(OnInstall, () => CanInstall));

    public ICommand CancelCommand =>
        __CancelCommand ?? (__CancelCommand = new RelayCommand(Cancel));

    public InstallStartViewModel()
    {
        // Resolve install location in priority order:
        // 1) startup override (--newinstlocation from uninstaller)
        // 2) normal startup argument (--instlocation)
        // 3) application information service default
        if (!string.IsNullOrWhiteSpace(StartupArguments.NewInstallLocation))
        {
            InstallLocation = StartupArguments.NewInstallLocation!;
        }
        else
        {
            InstallLocation = string.IsNullOrWhiteSpace(StartupArguments.InstallLocation)
                ? GetInstallLocation()
                : StartupArguments.InstallLocation!;
        }

        // Fire-and-forget: the constructor does not wait, and LoadLicenseTextAsync logs any
        // failure, so LicenseText stays unset until the read finishes or if it fails.
        _ = LoadLicenseTextAsync();

        // Telemetry is turned off only when both test flags are set. This runs before the Install
        // call below, so a continued run also stores the disabled setting.
        if (StartupArguments.IsTestMode && StartupArguments.NoUP)
        {
            EnableTelemetry = false;
        }

        // A continued run goes straight to Install(true), which adds no ContinueInstall or
        // start-time arguments, and returns before the Initiated event is sent.
        if (StartupArguments.ContinueInstall || StartupArguments.ContinueUninstall)
        {
            Install(true);
            return;
        }

        if (EnableTelemetry)
            TelemetryService.SendEventImmediately(new TelemetryEvent("Install_app_Initiated"));
    }

    /// <summary>
    /// Reports the opt-out itself; nothing is sent while telemetry stays enabled.
    /// </summary>
    private void TrySendTelemetryDisabledEvent()
    {
        if (!EnableTelemetry)
            TelemetryService.SendEventImmediately(new TelemetryEvent("Install_app_Disable_Telemetry"));
    }

    private async Task LoadLicenseTextAsync()
    {
        try
        {
            LicenseText = await LoadLicenseText();
        }
        catch (Exception e)
        {
            Log($"Can't load license text. Error => {e}");
        }
    }

    private string GetInstallLocation()
    {
        var applicationInfoService = ServicesProvider.ApplicationInformationService.Value;
        return applicationInfoService.GetInstallLocation();
    }

    /// <summary>
    /// A missing embedded resource gives an empty string instead of an exception. The finally block
    /// releases the stream both on that early return and when reading throws.
    /// </summary>
    private async Task<string> LoadLicenseText()
    {
        var assembly = Assembly.GetExecutingAssembly();
        var stream = assembly.GetManifestResourceStream("SelmeZa.Installer.EULA-Freeware.txt");

        try
        {
            if (stream is null)
            {
                return string.Empty;
            }

            using (var reader = new StreamReader(stream))
            {
                return await reader.ReadToEndAsync();
            }
        }
        finally
        {
            if (stream is not null)
            {
                await stream.DisposeAsync(); // Ensures stream is properly disposed
            }
        }
    }

    /// <summary>
    /// A failed check leaves the page usable by setting CanInstall back to true; only a full pass
    /// reaches Install(false).
    /// </summary>
    private async Task OnInstall(CancellationToken arg)
    {
        //Ensure that SelmeZa is not running
        var continueWork = await EnsureNoRunningProcesses();
        if (continueWork)
        {
            continueWork = await EnsureInstallLocationExists();
        }

        // Ensure enough disk space is available on the selected install location
        if (continueWork)
        {
            continueWork = await EnsureEnoughSpaceOnSelectedLocation();
        }

        if (!continueWork)
        {
            CanInstall = true;
            return;
        }

        Install(false);
    }

    private void Install(bool continueInstallation)
    {
        // Whole seconds since the Unix epoch. The same value is passed as the InstallStartTime
        // argument and saved to the settings, so both carry one start time.
        var startDateTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var processService = ServicesProvider.ProcessElevationService;

        // Send telemetry event before process elevation
        TrySendTelemetryDisabledEvent();

        var sb = new StringBuilder();
        // A fresh install marks the next run with ContinueInstall, and adds the start time only
        // when telemetry is on; a continued run adds nothing.
        if (!continueInstallation)
        {
            sb.AppendWithAsArgument("ContinueInstall");

            if (EnableTelemetry)
            {
                sb.AppendWithAsArgument($"InstallStartTime:{startDateTime}");
            }
        }

        processService.Value.EnsureProcessPermissions(sb, InstallLocation);

        // The choices are stored after EnsureProcessPermissions returns and before navigating to
        // the progress page.
        var settingsService = ServicesProvider.ApplicationSettingsService.Value;
        settingsService.EnableTelemetry = EnableTelemetry;
        settingsService.InstallLocation = InstallLocation;
        settingsService.CanCreateDesktopShortcut = CanCreateDesktopShortcut;
        settingsService.AddToSystemPath = AddToSystemPath;
        settingsService.InstallStartTime = startDateTime;
        NavigationService.NavigateToInstallInProgress();
    }

    private async Task<bool> EnsureInstallLocationExists()
    {
        try
        {
            // Get the drive from the install location path
            var driveLetter = Path.GetPathRoot(InstallLocation);

            if (driveLetter.IsEmpty())
            {
                // Invalid or unparseable path
                Log("Could not extract drive from install location: " + InstallLocation);
                var errorMessage = $"Invalid install location path: {InstallLocation}. Please select a valid location.";
                await ShowLocationErrorDialog(errorMessage, "Invalid Install Location");
                return false;
            }

            // Compared ignoring case, so c:\ matches C:\. A drive that exists but is not ready
            // fails the same way as one that is missing.
            var drive = DriveInfo.GetDrives()
                .FirstOrDefault(d => string.Equals(d.Name, driveLetter, StringComparison.OrdinalIgnoreCase));
            
            if (drive is not null && drive.IsReady)
            {
                Log("Drive " + driveLetter + " exists and is ready");
                // Drive exists and is ready
                return true;
            }
            
            Log("Drive " + driveLetter + " does not exist or is not ready");
            // Drive does not exist or is not ready
            var notFoundMessage = $"Drive {driveLetter} is not accessible. Please select a different install location.";
            await ShowLocationErrorDialog(notFoundMessage, "Drive Not Available");
            return false;
        }
        catch (Exception ex)
        {
            // Error checking drive
            Log($"Error checking selected install location drive: {ex}");
            var exceptionMessage = $"Unable to verify drive for location: {InstallLocation}. Please select another location.";
            await ShowLocationErrorDialog(exceptionMessage, "Drive Check Error");
            return false;
        }
    }

    /// <summary>
    /// The result is discarded because the popup offers only OK; the dialog is closed once the user
    /// responds.
    /// </summary>
    private async Task ShowLocationErrorDialog(string warningText, string caption)
    {
        var popup = new PopupBuilder()
            .WithCaption(caption)
            .WithPrimaryButtonName("OK")
            .WithSecondaryButtonName(null) // Hide second button
            .WithInnerTemplateName("InformationPopupTemplate")
            .WithViewModel(new InformationPopupViewModel(warningText))
            .BuildActionPopup<InformationPopupViewModel>();

        var dialogService = ServicesProvider.DialogService.Value;
        _ = await dialogService.ShowDialog(popup);
        dialogService.CloseDialog();
    }

    private async Task<bool> EnsureEnoughSpaceOnSelectedLocation()
    {
        try
        {
            // Check available free space on the selected install location
            var freeSpaceBytes = __ApplicationInfoService.GetDiskFreeSpace(InstallLocation);

            // Free space exactly equal to the requirement passes.
            if (freeSpaceBytes >= Constants.RequiredSpaceInBytes)
            {
                return true;
            }

            // Insufficient disk space
            var freeSpace = freeSpaceBytes / (1024 * 1024);
            string warningText = $"There is not enough disk space available on the selected location. " +
                $"At least {Constants.RequiredSpaceInBytes / (1024 * 1024)} MB of free space is required, " +
                $"but only {freeSpace} MB is available on drive {InstallLocation}.";

            var popup = new PopupBuilder()
            .WithCaption("Insufficient Disk Space")
            .WithPrimaryButtonName("OK")
            .WithSecondaryButtonName(null) // Hide second button
            .WithInnerTemplateName("InformationPopupTemplate")
            .WithViewModel(new InformationPopupViewModel(warningText))
            .BuildActionPopup<InformationPopupViewModel>();

            var dialogService = ServicesProvider.DialogService.Value;
            var result = await dialogService.ShowDialog(popup);

            dialogService.CloseDialog();
            Log($"Insufficient disk space on {InstallLocation}: {freeSpace} MB available, {Constants.RequiredSpaceInBytes / (1024 * 1024)} MB required");
            return false;
        }
        catch (Exception ex)
        {
            // Error checking disk space, log and continue
            Log($"Error checking disk space: {ex}");
            // Returning true lets OnInstall go on to Install even though the space was never
            // measured.
            return true;
        }
    }

    private async Task<bool> EnsureNoRunningProcesses()
    {
        var runningProcessesService = ServicesProvider.RunningProcessesService.Value;
        // With no running instance there is nothing to ask; otherwise the popup offers OK and
        // Cancel.
        if (!runningProcessesService.HasAnyRunningProcesses())
        {
            return true;
        }

        // Dialog
        var viewModel = new InformationPopupViewModel("SelmeZa is currently running. Please close it and run the installer again.");
        var popup = new PopupBuilder()
            .WithCaption("SelmeZa installer")
            .WithPrimaryButtonName("OK")
            .WithSecondaryButtonName("Cancel")
            .WithInnerTemplateName("InformationPopupTemplate")
            .WithViewModel(viewModel)
            .BuildActionPopup<InformationPopupViewModel>();

        var dialogService = ServicesProvider.DialogService.Value;
        var result = await dialogService.ShowDialog(popup);

        dialogService.CloseDialog();
        // Any result other than No, including OK, returns false, which keeps the user on this
        // page. Only No ends the installer.
        if (result.Result != Models.DialogResult.No)
        {
            return false;
        }

        Log($"Cancel decision. Running processes detected.");
        Cancel();
        return false;
    }

    /// <summary>
    /// Ends the process at once with exit code 0, without going through the application shutdown
    /// service that the main window's close command uses.
    /// </summary>
    private void Cancel()
    {
        Environment.Exit(0);
    }
}
