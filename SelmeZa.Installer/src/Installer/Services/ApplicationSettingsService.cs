using System;
using SelmeZa.Common.Extensions;
using SelmeZa.Installer.Helpers;

namespace SelmeZa.Installer.Services;

/// <summary>
/// The choices of this run: set by the start page, or taken from the startup arguments when the
/// installer runs without a window or was relaunched.
/// </summary>
public class ApplicationSettingsService : BaseService
{
    public string InstallLocation { get; set; }

    public bool EnableTelemetry { get; set; } = true;

    public bool CanCreateDesktopShortcut { get; set; } = true;

    public bool AddToSystemPath { get; set; } = true;

    /// <summary>
    /// Unix seconds.
    /// </summary>
    public long InstallStartTime { get; set; }

    /// <summary>
    /// Runs once the startup arguments are parsed. A new folder wins over the given one; an update
    /// or an uninstall without a folder works on the installed one, read from the uninstall key.
    /// </summary>
    public void EnsureRequiredData()
    {
        InstallLocation = StartupArguments.NewInstallLocation.HasText()
            ? StartupArguments.NewInstallLocation
            : StartupArguments.InstallLocation;

        if (InstallLocation.IsEmpty() && (StartupArguments.Update || StartupArguments.Uninstall || StartupArguments.ContinueUninstall))
        {
            InstallLocation = ServicesProvider.ApplicationInformationService.Value.GetInstallLocation();
        }

        InstallStartTime = long.TryParse(StartupArguments.InstallStartTime, out var startTime)
            ? startTime
            : DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        Log($"Install location => {InstallLocation}");
    }
}
