/*
 * Removes the installed application. Uninstall builds arguments for a follow-up run and may
 * relaunch itself elevated without UI and exit; otherwise it sends uninstall telemetry, deletes
 * the shortcuts, the install folder with its backup and update siblings, the registry entry and
 * environment variable entries, and schedules deletion of its own executable. On a normal
 * uninstall, shared settings in ApplicationSettingsService are first refreshed from the registry's
 * AppData, and later steps read them. Shortcut, folder and registry removal log and swallow their
 * own errors, so one failure there does not stop the rest.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.Versioning;
using System.Text.Json;
using Microsoft.Win32;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities;
using SelmeZa.Installer.Common;
using SelmeZa.Installer.Helpers;
using SelmeZa.Installer.Interfaces;

namespace SelmeZa.Installer.Services;

[SupportedOSPlatform("windows")]
public class UninstallService(
    IWritableRegistryService writableRegistryService,
    ProcessElevationService processElevationService,
    ApplicationInformationService applicationInformationService,
    ProcessHelperService processHelperService,
    TelemetryService telemetryService,
    ApplicationSettingsService applicationSettingsService,
    IAppDataSerializationService appDataSerializationService,
    EnvironmentVariableService environmentVariableService,
    ApplicationShutdownService applicationShutdownService
    ) : BaseService
{
    /// <summary>
    /// Upper bound on delete attempts for each folder in RemoveFolder.
    /// </summary>
    private const int MaxRemoveFolderRetries = 5;

    private readonly IWritableRegistryService __WritableRegistryService = writableRegistryService;

    private readonly ProcessElevationService __ProcessElevationService = processElevationService;
    private readonly ApplicationInformationService __ApplicationInformationService = applicationInformationService;

    private readonly ProcessHelperService __ProcessHelperService = processHelperService;
    private readonly TelemetryService __TelemetryService = telemetryService;

    private readonly ApplicationSettingsService __ApplicationSettingsService = applicationSettingsService;
    private readonly IAppDataSerializationService __AppDataSerializationService = appDataSerializationService;

    private readonly EnvironmentVariableService __EnvironmentVariableService = environmentVariableService;

    private readonly ApplicationShutdownService __ApplicationShutdownService = applicationShutdownService;

    /// <summary>
    /// Returns true only when removal ran to the end in this process. False means an error, a
    /// failed elevated relaunch, or that the work was handed to an elevated copy. The arguments
    /// collected below are meant for that relaunched copy.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> Uninstall(bool isReinstall, bool removeUserData = false, string uninstallReasons = "") {
        try {
            Log($"Start app uninstall. Is Reinstall => {isReinstall}");

            var arguments = new StringBuilder();

            if (removeUserData) {
                arguments.AppendWithAsArgument("RemoveUserData");
            }

            arguments.AppendWithAsArgument("ContinueUninstall");

            if (uninstallReasons.HasText()) {
                arguments.AppendWithAsArgument($"UninstallReasons:\"{uninstallReasons}\"");
            }

            if (isReinstall) {
                arguments.AppendWithAsArgument("IsReinstall");
                // On reinstall, the target location from the shared settings service is passed
                // along as NewInstallLocation.
                var newInstallPath = ServicesProvider.ApplicationSettingsService.Value.InstallLocation;
                arguments.AppendWithAsArgument($"NewInstallLocation:{newInstallPath}");
            }

            // A UI run flagged as elevated does not uninstall itself: it starts a second elevated
            // copy with NoUI plus the arguments above, then shuts down, so the removal happens in
            // that copy. Reinstalls and NoUI runs skip this branch.
            if (StartupArguments.Elevated && !StartupArguments.NoUI && !isReinstall) {
                Log("Rerun uninstall with elevated permissions.");
                arguments.AppendWithAsArgument("NoUI");
                
                // Start elevated process and shutdown current
                if (!__ProcessHelperService.StartElevatedProcess(Environment.ProcessPath!, arguments.ToString())) {
                    Log("Failed to start elevated process.");
                    return false;
                }

                Log("Elevated process started successfully. Shutting down current process.");
                
                // Force full process termination using ApplicationShutdownService
                await __ApplicationShutdownService.ShutdownAsync(0, 500);
                // Reached only if shutdown returns; false tells the caller that this process did
                // not perform the uninstall.
                return false;
            }

            // Receives the collected arguments and the install location, and runs before any file
            // or registry change.
            __ProcessElevationService.EnsureProcessPermissions(arguments, __ApplicationInformationService.GetInstallLocation());
            
            // This must run before UnregisterAppInRegistry deletes the SelmeZa key, because it
            // reads AppData from that key, including the AddToSystemPath flag used below. On
            // reinstall the flag is not refreshed.
            if (!isReinstall) {
                await TrySendUninstallTelemetry(uninstallReasons);
            }
            // After telemetry the order is shortcuts, folders, registry key, then environment
            // variables; that last step depends on the AddToSystemPath value loaded earlier.
            RemoveShortcuts();
            RemoveFolders();
            UnregisterAppInRegistry();
            TryRemoveProductFromEnvironmentVariables();

            if (!isReinstall) {
                // Skipped on reinstall, so the running executable stays. User data is removed only
                // when removeUserData is set, because an empty path makes the script leave out
                // rmdir.
                DeferredRemoval.DeleteCurrentExecutable(
                    removeUserData ? Constants.AppDataPath : string.Empty
                );
            }

            return true;
        }
        catch (Exception exception) {
            Log($"Can't uninstall. Error => {exception}");
            return false;
        }
    }

    private void TryRemoveProductFromEnvironmentVariables() {
        // When the flag is false, no environment variable is touched.
        if (!__ApplicationSettingsService.AddToSystemPath) {
            return;
        }

        Log("Try remove product from environment variables");
        var resultRemoving = __EnvironmentVariableService.RemoveProductFromAllPaths();
        Log($"Remove from from environment variables => {resultRemoving}");
    }

    /// <summary>
    /// Loads the stored settings first, so the EnableTelemetry check uses the registry value; this
    /// call also sets AddToSystemPath for the later environment step.
    /// </summary>
    private async Task TrySendUninstallTelemetry(string uninstallReasons) {
        ReadAppDataFromRegistry();

        if (!__ApplicationSettingsService.EnableTelemetry) {
            Log("Telemetry is disabled while sending uninstall event.");
            return;
        }

        var telemetryEvent = new TelemetryEvent("Uninstall_app");
        // A non-empty parameter wins over the reasons from the command line. The text is split
        // into 255-character chunks named "reasons", so long input spreads over several
        // properties.
        if (uninstallReasons.HasText() || StartupArguments.UninstallReasons.HasText()) {
            var reasonsData = uninstallReasons.HasText()
                ? uninstallReasons
                : StartupArguments.UninstallReasons;

            var propertiesChunks = reasonsData.DivideStringIntoChunks("reasons", 255);
            telemetryEvent.Properties.AddRange(propertiesChunks);
        }

        // The send runs on the thread pool and this method returns at once, so the uninstall does
        // not wait for the network; success or failure is only logged.
        _ = System.Threading.Tasks.Task.Run(async () => {
            try {
                var isSent = await __TelemetryService.SendEventImmediately(telemetryEvent);
                Log($"Uninstall telemetry event sent => {isSent}");
            } catch (Exception exception) {
                Log("Failed to send uninstall telemetry: " + exception.Message);
            }
        });
        
        Log("Uninstall telemetry queued for background sending.");
    }

    /// <summary>
    /// Copies IsTelemetryEnabled and AddToSystemPath from the serialized AppData value into the
    /// settings service. A missing key or value, a failed deserialization or an exception leaves
    /// the previous settings unchanged.
    /// </summary>
    private void ReadAppDataFromRegistry() {
        try {
            Log("Try read AppData from register");
            using var uninstallKey = __WritableRegistryService.GetUserUninstallRegistryKey();
            using var appKey = uninstallKey?.OpenSubKey("SelmeZa");

            var rawApplicationInformationData = appKey?.GetValue("AppData");
            if (rawApplicationInformationData == null) {
                Log("AppData not found.");
                return;
            }

            var deserializeApplicationInformationData = __AppDataSerializationService.Deserialize(rawApplicationInformationData);
            if (deserializeApplicationInformationData == null) {
                Log("AppData not found.");
                return;
            }

            __ApplicationSettingsService.EnableTelemetry = deserializeApplicationInformationData.IsTelemetryEnabled;
            __ApplicationSettingsService.AddToSystemPath = deserializeApplicationInformationData.AddToSystemPath;
            Log("AppData retrieved.");
        }
        catch (Exception exception) {
            Log("Failed to read AppData from registry: " + exception.Message);
        }
    }

    private void UnregisterAppInRegistry() {
        try {
            Log("Try unregister app.");
            using RegistryKey? uninstallKey = __WritableRegistryService.GetUserUninstallRegistryKey();
            // DeleteSubKey removes only a key without subkeys and throws when the key is missing;
            // either error is logged, not rethrown.
            uninstallKey?.DeleteSubKey("SelmeZa");
            Log("App unregistered.");
        }
        catch (Exception exception) {
            Log("Failed to delete uninstall registry key: " + exception.Message);
        }
    }

    /// <summary>
    /// Removes SelmeZa.lnk from the current user's desktop and Start menu folders; files that are
    /// absent are skipped.
    /// </summary>
    private void RemoveShortcuts() {
        var desktopShortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "SelmeZa.lnk");
        var startMenuShortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "SelmeZa.lnk");

        RemoveFile(desktopShortcut);
        RemoveFile(startMenuShortcut);
    }

    private void RemoveFile(string shortcutPath) {
        if (!File.Exists(shortcutPath)) {
            return;
        }

        try {
            File.Delete(shortcutPath);
        }
        catch (Exception exception) {
            Log("Failed to delete shortcut: " + exception.Message);
        }
    }

    private void RemoveFolders() {
        var folderPath = __ApplicationInformationService.GetInstallLocation();

        RemoveFolder(folderPath);

        // These are sibling folders named from the install path, for example "C:\Apps\SelmeZa"
        // gives "C:\Apps\SelmeZa_backup".
        var backupFolderPath = $"{folderPath}_backup";
        RemoveFolder(backupFolderPath);

        var updateFolderPath = $"{folderPath}_update";
        RemoveFolder(updateFolderPath);
    }

    /// <summary>
    /// Retries recursive deletion up to MaxRemoveFolderRetries times with 300 ms pauses. With 5
    /// attempts that makes at most 4 pauses, about 1.2 s, before it gives up and logs. A successful
    /// attempt ends the loop through the break after the try.
    /// </summary>
    private void RemoveFolder(string folderPath) {
        if (!Directory.Exists(folderPath)) {
            Log("Application folder is absent. Path => " + folderPath);
            return;
        }

        var retryCount = 1;
        while (retryCount <= MaxRemoveFolderRetries) {
            try {
                Directory.Delete(folderPath, true);
                Log("App directory removed => " + folderPath);
            }
            catch (Exception exception) {
                Log($"Can't remove folder. Path => {folderPath}. Attempt {retryCount} of {MaxRemoveFolderRetries}. Error => {exception}");
            
                if (retryCount >= MaxRemoveFolderRetries) {
                    Log($"Failed to remove folder after {MaxRemoveFolderRetries} attempts. Path => {folderPath}. Error => {exception}");
                    break;
                }

                retryCount++;
                Thread.Sleep(300);
                continue;
            }

            break;
        }
    }
}
