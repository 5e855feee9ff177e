/*
 * Refreshes the application's uninstall registry entry after an update. Update reads the
 * executable's file version and the application folder into an ApplicationModel, and PatchRegistry
 * writes the name, versions, publisher, icon, contact and estimated size into the application key.
 * A failure before patching is logged and reported through an immediately sent telemetry event.
 */
using System;
using System.Diagnostics;
using System.Runtime.Versioning;
using Microsoft.Win32;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Models;
using SelmeZa.Installer.Common;
using SelmeZa.Installer.Helpers;
using SelmeZa.Installer.Interfaces;
using SelmeZa.Installer.Models;

namespace SelmeZa.Installer.Services;

[SupportedOSPlatform("windows")]
public class UpdateService(
    IDirectoriesService directoriesService,
    IWritableRegistryService writableRegistryService,
    TelemetryService telemetryService
    ) : BaseService
{
    private readonly IDirectoriesService __DirectoriesService = directoriesService;
    private readonly IWritableRegistryService __WritableRegistryService = writableRegistryService;
    private readonly TelemetryService __TelemetryService = telemetryService;

    public async System.Threading.Tasks.Task<bool> Update() {
        try {
            var applicationExecutablePath = __DirectoriesService.GetApplicationExecutablePath();
            // The version, the icon and the size all come from the installed folder.
            var applicationModel = new ApplicationModel() {
                Name = "SelmeZa",
                Version = FileVersionInfo.GetVersionInfo(applicationExecutablePath).FileVersion,
                MainExePath = applicationExecutablePath,
                WorkingDirectory = __DirectoriesService.GetApplicationFolder(),
            };

            // PatchRegistry catches its own errors, so a failed registry write is only logged and
            // Update still returns true.
            PatchRegistry(applicationModel);

            Log("Update completed successfully.");
            return true;
        }
        catch (Exception exception) {
            Log($"Can't update. Error => {exception}");
            // Awaited, so the error event is sent before Update returns false.
            var isSent = await __TelemetryService.SendEventImmediately(new TelemetryEvent("Application_Update_Error"));
            Log($"Update error telemetry event sent: {isSent}");
            return false;
        }
    }

    private void PatchRegistry(ApplicationModel applicationModel) {
        try {
            // Opened writable; the using disposes the key once all values are written.
            using var registryKey = __WritableRegistryService.OpenApplicationRegistryKey(true);

            registryKey.SetValue("DisplayName", applicationModel.Name);
            registryKey.SetValue("ApplicationVersion", applicationModel.Version);
            registryKey.SetValue("Publisher", Constants.PublisherName ?? "");
            registryKey.SetValue("DisplayIcon", applicationModel.MainExePath);
            registryKey.SetValue("DisplayVersion", applicationModel.Version);
            registryKey.SetValue("Contact", Constants.ContactEmail);
            // Stored as a DWORD in KiB computed from the working directory, so a 10 MiB folder
            // gives 10240.
            registryKey.SetValue("EstimatedSize", applicationModel.WorkingDirectory.CalculateDirectorySize(), RegistryValueKind.DWord);
        }
        catch (Exception exception) {
            Log($"Can't patch registry after update. Error => {exception}");
        }
    }
}
