/*
 * Names the telemetry events the installer can emit: install start, telemetry opt-out, completion,
 * failure, uninstall, and global and update errors. Changing a value changes the event name sent,
 * while renaming a constant does not.
 */
namespace SelmeZa.Installer.Common;

public static class TelemetryEvents
{
    public const string InstallAppInitiated = "Install_app_Initiated";
    public const string InstallAppDisableTelemetry = "Install_app_Disable_Telemetry";
    public const string InstallationCompleted = "Installation_Completed";
    public const string InstallationFailed = "Installation_Failed";
    public const string UninstallApp = "Uninstall_app";
    public const string GlobalError = "Global_Error";
    public const string ApplicationUpdateError = "Application_Update_Error";
}
