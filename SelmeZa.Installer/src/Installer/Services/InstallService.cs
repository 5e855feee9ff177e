/*
 * Installs the application by running the install work on a background task alongside a fixed
 * delay, and returning the work's result once both have ended. The work removes any existing
 * install through the uninstall service and extracts the embedded zip artifact into the
 * application folder. It reads the version from the executable, creates Start Menu and optional
 * desktop shortcuts, and on Windows copies the running installer into an app-data Downloads folder
 * and writes uninstall registry values that point at that copy. It then logs system information,
 * sends a completion telemetry event when telemetry is enabled, and prints a line to the console
 * in silent mode. Access denied relaunches the installer elevated and exits, while other failures
 * are logged and reported and return false.
 */
using Microsoft.Win32;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities;
using SelmeZa.Installer.Common;
using SelmeZa.Installer.Helpers;
using SelmeZa.Installer.Interfaces;
using SelmeZa.Installer.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;

namespace SelmeZa.Installer.Services;

public class InstallService : BaseService, IDisposable
{
    private readonly IDirectoriesService __DirectoriesService;
    private readonly IWritableRegistryService __WritableRegistryService;
    private readonly ProcessHelperService __ProcessHelperService;
    private readonly UninstallService __UninstallService;
    private readonly ApplicationInformationService __ApplicationInformationService;
    private readonly ApplicationSettingsService __ApplicationSettingsService;
    private readonly TelemetryService __TelemetryService;
    private readonly IAppDataSerializationService __AppDataSerializationService;

    /// <summary>
    /// Its token is passed only to Task.Run in Install, and Dispose releases it.
    /// </summary>
    private readonly CancellationTokenSource __CancellationTokenSource = new CancellationTokenSource();

    public InstallService(IDirectoriesService directoriesService,
        IWritableRegistryService writableRegistryService,
        ProcessHelperService processHelperService,
        UninstallService uninstallService,
        ApplicationInformationService applicationInformationService,
        ApplicationSettingsService applicationSettingsService,
        TelemetryService telemetryService,
        IAppDataSerializationService appDataSerializationService)
    {
        __DirectoriesService = directoriesService;
        __WritableRegistryService = writableRegistryService;
        __ProcessHelperService = processHelperService;
        __UninstallService = uninstallService;
        __ApplicationInformationService = applicationInformationService;
        __ApplicationSettingsService = applicationSettingsService;
        __TelemetryService = telemetryService;
        __AppDataSerializationService = appDataSerializationService;
    }

    /// <summary>
    /// Returns true only when TryInstall reached its success return; in silent mode, progress and
    /// errors also go to the console.
    /// </summary>
    public async Task<bool> Install(bool isSilentInstallation = false)
    {
        // Task.Run unwraps the async delegate, so installTask completes when TryInstall has fully
        // finished, not at its first await.
        var installTask = Task.Run(() => TryInstall(isSilentInstallation), __CancellationTokenSource.Token);
        // The install is held until the fixed delay has also passed, so the progress page shows
        // for at least that long even on a fast install.
        var fakeTask = Task.Delay(Constants.FakeInstallTimeout);

        await Task.WhenAll(installTask, fakeTask);

        // Reading Result here does not block, because WhenAll has already waited for both tasks.
        return installTask.Result;
    }

    private async Task<bool> TryInstall(bool isSilentInstallation)
    {
        // Resolved before the try block so the elevated relaunch in the catch can pass the same
        // folder; an exception here is not caught and surfaces from Install's await.
        var installationFolder = __DirectoriesService.GetApplicationFolder();

        // An existing installation is removed first; its failure is only logged and the install
        // carries on.
        await TryRemoveOldVersions();

        try
        {
            // Extraction runs before the version read below, so the executable is on disk first;
            // any exception from it ends the install through the catch blocks.
            UnzipArtifacts(installationFolder);

            var appExecutablePath = __DirectoriesService.GetApplicationExecutablePath();
            var mainExePath = Path.Combine(installationFolder, $"{Constants.AppName}.exe");

            // The version comes from the file at the directories service's executable path, and
            // GetVersionInfo throws FileNotFoundException if that file is missing; FileVersion can
            // be null when the file has no version resource.
            var applicationModel = new ApplicationModel
            {
                Name = Constants.AppName,
                Version = FileVersionInfo.GetVersionInfo(appExecutablePath).FileVersion,
                Description = Constants.AppDescription,
                MainExePath = mainExePath,
                WorkingDirectory = installationFolder
            };

            // The desktop shortcut depends on the settings, while the Start Menu shortcut is
            // always attempted; CreateShortcut only logs its failures, so neither stops the
            // install.
            if (__ApplicationSettingsService.CanCreateDesktopShortcut)
            {
                CreateShortcut(applicationModel.MainExePath, applicationModel.Name, Environment.SpecialFolder.DesktopDirectory);
            }

            CreateShortcut(applicationModel.MainExePath, applicationModel.Name, Environment.SpecialFolder.StartMenu);

            // RegisterUninstall is marked Windows-only, and this check keeps both the installer
            // copy and the registry writes off other platforms.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var installerPath = CopyInstaller();
                // When the copy fails, installerPath is empty, and RegisterUninstall logs this and
                // writes no values.
                RegisterUninstall(applicationModel, installerPath);
            }

            // System information is logged only after all install steps have succeeded, and its
            // own errors are caught inside.
            await LogSystemInfoAsync();

            SendInstallCompletedEvent();
            
            Log($"Installation completed successfully.");

            if (isSilentInstallation)
            {
                Console.WriteLine($"Installation completed. Folder: {installationFolder}");
            }

            return true;
        }
        catch (UnauthorizedAccessException)
        {
            // On access denied the installer restarts itself elevated with the same folder and
            // this process exits, so the false return is never seen.
            __ProcessHelperService.StartElevatedProcess(Environment.ProcessPath, $"/InstallLocation:\"{installationFolder}\"");
            // Exit ends the process here, so the return below exists only to satisfy the compiler.
            Environment.Exit(0);
            return false;
        }
        catch (Exception e)
        {
            // The full exception, including the stack trace, goes to the log, while the console
            // and telemetry receive only the message.
            Log($"Can't install. Error => {e}");

            if (isSilentInstallation)
            {
                Console.WriteLine("[Error] " + e.Message);
            }

            SendInstallFailedEvent(e.Message);

            return false;
        }
    }

    /// <summary>
    /// Sends a failure event carrying only the exception message, and only when telemetry is
    /// enabled in settings.
    /// </summary>
    private void SendInstallFailedEvent(string exceptionMessage)
    {
        if (!__ApplicationSettingsService.EnableTelemetry)
        {
            return;
        }

        var telemetryEvent = new TelemetryEvent("Installation_Failed", new()
        {
            {"Error", exceptionMessage}
        });

        // The returned task is not awaited, so send failures are not observed here.
        __TelemetryService.SendEventImmediately(telemetryEvent);
    }

    private void SendInstallCompletedEvent()
    {
        if (!__ApplicationSettingsService.EnableTelemetry)
        {
            return;
        }
        
        // The try keeps a bad stored start time or a telemetry error from turning a finished
        // install into a failure; such errors are only logged.
        try
        {
            // Duration is now minus the stored start in Unix seconds, e.g. 3725 s gives
            // "01:02:05"; parts beyond 24 hours are not shown by this format.
            var installDurationTotal = TimeSpan.FromSeconds(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - __ApplicationSettingsService.InstallStartTime);
            var telemetryEvent = new TelemetryEvent("Installation_Completed", new()
            {
                {"Duration_Time", installDurationTotal.ToString("hh\\:mm\\:ss")},
             });
             
            __TelemetryService.SendEventImmediately(telemetryEvent);
        }
        catch (Exception e)
        {
            Log($"Can't send install complete telemetry. Error => {e}");
        }
    }

    /// <summary>
    /// Uninstall is called with true, false and an empty string, and a false result or any
    /// exception is only logged, so the install always goes on.
    /// </summary>
    private async Task TryRemoveOldVersions()
    {
        try
        {
            if (!__ApplicationInformationService.IsApplicationInstalled())
            {
                return;
            }

            Log("Application already installed. ReInstall...");

            var uninstallResult = await __UninstallService.Uninstall(true, false, "");
            Log(uninstallResult ? "Old version removed." : "Can't uninstall the application. Installation failed. Continue.");
        }
        catch (Exception e)
        {
            Log($"Can't uninstall the application. Continue. Installation error => {e}.");
        }
    }

    /// <summary>
    /// Returns the path of the copied installer, or an empty string when the source path is unknown
    /// or the copy throws; RegisterUninstall relies on that empty value to skip registration.
    /// </summary>
    private string CopyInstaller()
    {
        try
        {
            var installerFolderPath = Path.Combine(Constants.AppDataPath, "Downloads");

            if (!Directory.Exists(installerFolderPath))
            {
                Directory.CreateDirectory(installerFolderPath);
            }

            var targetInstallerPath = Path.Combine(installerFolderPath, $"{Constants.InstallerName}.exe");

            // The path of the running executable is what gets copied, so the uninstall entry can
            // start the same installer later.
            var currentInstallerPath = Process.GetCurrentProcess().MainModule?.FileName;

            if (string.IsNullOrWhiteSpace(currentInstallerPath))
            {
                Log("Can't detect source installer name");
                return string.Empty;
            }

            Log("Source File name => " + currentInstallerPath);

            // Overwrite is on, so a repeat install replaces an earlier copy at the same target
            // path.
            File.Copy(currentInstallerPath, targetInstallerPath, true);

            return targetInstallerPath;
        }
        catch (Exception e)
        {
            Log($"can't copy installer. Error =>{e}");
            return string.Empty;
        }
    }

    /// <summary>
    /// The shortcut file is the application name plus .lnk in the given special folder, for example
    /// App.lnk in the Start Menu folder; it gets the target's folder and the target path itself,
    /// and errors are only logged.
    /// </summary>
    private void CreateShortcut(string targetPath, string applicationName, Environment.SpecialFolder specialFolder)
    {
        try
        {
            var shortcutPath = Path.Combine(Environment.GetFolderPath(specialFolder), $"{applicationName}.lnk");
            var shortcutHelper = new ShortcutHelper();
            shortcutHelper.CreateShortcut(shortcutPath, targetPath, Constants.Description, Path.GetDirectoryName(targetPath), targetPath);
        }
        catch (Exception e)
        {
            Log($"Can't create shortcut. Error => {e}");
        }
    }

    /// <summary>
    /// Writes uninstall values into the key that the registry service creates; the using disposes
    /// the key when the method returns, and any registry error is logged, so a successful install
    /// stays successful.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private void RegisterUninstall(ApplicationModel applicationModel, string installerPath)
    {
        try
        {
            if (installerPath.IsEmpty())
            {
                Log("Can't register installer. It's path is empty.");
                return;
            }

            using var key = __WritableRegistryService.CreateApplicationRegistryKey();

            if (key == null)
            {
                Log("Can't create uninstall key.");
                return;
            }

            // Captures the telemetry and system-path choices with a fixed Version of 1, serialized
            // into the AppData value below.
            var appDataRecord = new AppDataRecord
            {
                IsTelemetryEnabled = __ApplicationSettingsService.EnableTelemetry,
                AddToSystemPath = __ApplicationSettingsService.AddToSystemPath,
                Version = 1
            };

            key.SetValue("DisplayName", applicationModel.Name);
            key.SetValue("ApplicationVersion", applicationModel.Version);
            key.SetValue("Publisher", Constants.PublisherName ?? "");
            key.SetValue("DisplayIcon", applicationModel.MainExePath);
            key.SetValue("DisplayVersion", applicationModel.Version);
            key.SetValue("Contact", Constants.ContactEmail);
            // Written in UTC as a two-digit year, month and day, followed by 24-hour hours and
            // minutes.
            key.SetValue("InstallDate", DateTimeOffset.UtcNow.ToString("yy-MM-dd HH:mm"));
            // Uninstall runs the copied installer with these switches, so the copy must exist or
            // the entry points nowhere.
            key.SetValue("UninstallString", $"{installerPath} /uninstall /elevated");
            // Stored as a DWORD, so the computed size must fit in 32 bits.
            key.SetValue("EstimatedSize", CommonExtensions.CalculateDirectorySize(applicationModel.WorkingDirectory), RegistryValueKind.DWord);
            key.SetValue("WorkingDirectory", applicationModel.WorkingDirectory);
            // Settings chosen at install time are kept in the uninstall key for the later
            // uninstall run.
            key.SetValue("AppData", __AppDataSerializationService.Serialize(appDataRecord), RegistryValueKind.String);
        }
        catch (Exception e)
        {
            Log($"Can't register application uninstall data. Error => {e}");
        }
    }

    /// <summary>
    /// Every file entry is written under targetPath, and existing files are overwritten; files that
    /// are absent from the archive are not deleted here.
    /// </summary>
    private void UnzipArtifacts(string targetPath)
    {
        Log("Start unzipping...");
        using var zipToOpen = ArtifactLoader.GetArtifactStream(Constants.ArtifactFileName);
        if (!Directory.Exists(targetPath))
        {
            Directory.CreateDirectory(targetPath);
        }

        using var archive = new ZipArchive(zipToOpen);
        foreach (var entry in archive.Entries)
        {
            // Each entry is resolved to a full path under the target and overwritten if it exists;
            // the folders of nested entries are created, and folder entries hold no file.
            var destinationPath = Path.GetFullPath(Path.Combine(targetPath, entry.FullName));
            Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);
            if (entry.Name.Length > 0)
            {
                entry.ExtractToFile(destinationPath, true);
            }
        }

        Log("App unzipped to path => " + targetPath);
    }

    /// <summary>
    /// Takes the system info service from ServicesProvider and writes two blocks to the file log;
    /// each block has its own try, so one failing still lets the other run, and a null service logs
    /// nothing.
    /// </summary>
    private static async Task LogSystemInfoAsync()
    {
        var systemInfoService = ServicesProvider.SystemInfoService.Value;

        if (systemInfoService != null)
        {
            try
            {
                var systemInfo = await systemInfoService.GetSystemInfoAsync();
                FileLogger.Log("=== System Information ===");
                FileLogger.Log($"OS Version: {systemInfo.OsVersion}");
                FileLogger.Log($"OS Architecture: {systemInfo.OsArchitecture}");
                FileLogger.Log($".NET Version: {systemInfo.DotNetVersion}");
                FileLogger.Log($"Machine Name: {systemInfo.MachineName}");
                FileLogger.Log($"Processor: {systemInfo.ProcessorName}");
                FileLogger.Log($"Processor Cores: {systemInfo.ProcessorCores}");
                FileLogger.Log($"Total Memory: {systemInfo.TotalMemoryMb} MB");
                // N0 groups thousands by the current culture, so 512000 prints as 512,000 under a
                // culture that uses commas.
                FileLogger.Log($"Total Disk Space -  app: {systemInfo.AppDriveTotalSpaceMb:N0} MB");
                FileLogger.Log($"Free Disk Space  -  app: {systemInfo.AppDriveFreeSpaceMb:N0} MB");
                FileLogger.Log($"Free Disk Space  - boot: {systemInfo.BootDriveFreeSpaceMb:N0} MB");
            }
            catch (Exception e)
            {
                FileLogger.Log($"Failed to log system info: {e}");
            }

            try
            {
                var runtimeMetrics = await systemInfoService.GetRuntimeMetricsAsync();
                FileLogger.Log("=== Runtime Metrics ===");
                FileLogger.Log($"Free RAM: {runtimeMetrics.AvailableMemoryMb:N0} MB  " +
                               $"Used RAM: {runtimeMetrics.UsedMemoryMb:N0} MB  " +
                               $"Working Set: {runtimeMetrics.WorkingSetMb} MB  " +
                               $"GC Memory: {runtimeMetrics.GcMemoryMb} MB");
                FileLogger.Log("========================");
            }
            catch (Exception e)
            {
                FileLogger.Log($"Failed to log runtime metrics: {e}");
            }
        }
    }


    /// <summary>
    /// The field is created at construction and never reassigned, so the null check never skips the
    /// release.
    /// </summary>
    public void Dispose()
    {
        __CancellationTokenSource?.Dispose();
    }
}
