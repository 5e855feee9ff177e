namespace SelmeZa.Domain.Entities.DB;

public sealed class ApplicationSettingsEntity : DBEntity
{
    // Default values
    public bool IsDarkMode { get; set; } = true;
    /// <summary>
    /// Starting window size in pixels before the user resizes; left and top start at zero.
    /// </summary>
    public int MainWindowWidth { get; set; } = 1440;
    public int MainWindowHeight { get; set; } = 950;
    public bool IsMainWindowCentered { get; set; } = true;
    public bool IsSpeedGraphZoomMode { get; set; } = true;
    public bool IsApplicationAutoUpdatesEnabled { get; set; } = true;
    public bool IsDriveUsbDetailsExpanded { get; set; } = true;
    public bool IsDriveSeagateFarmExpanded { get; set; } = true;
    public bool IsDriveHistoryExpanded { get; set; } = true;

    public bool IsTelemetryEnabled { get; set; } = false;
    public bool MainWindowMaximized { get; set; } = false;
    public int MainWindowLeft { get; set; } = 0;
    public int MainWindowTop { get; set; } = 0;
    public bool IsDashboardSerialNumbersEnabled { get; set; } = false;
    public bool IsSectorCopyNoteDismissed { get; set; } = false;

    // checkbox expansion isn't used as a "default setting" in the main dialog drive panel
    // because when a new drive is selected, if its checkbox values were different (from drive A to drive B)
    // deep monkey patching would be required to update the checkbox value (IsChecked = value)
    public bool IsDriveEraseCapabilitiesExpanded { get; set; } = false;
    public bool IsDriveSmartExpanded { get; set; } = false;
    public bool IsDriveSelfTestsExpanded { get; set; } = false;
    public bool IsDriveSerialVisible { get; set; } = false;
    /// <summary>
    /// Null means no report folder has been chosen yet.
    /// </summary>
    public string? DriveReportFolder { get; set; }
    public bool IsDriveScreenshotFullSmart { get; set; } = false;
    public bool IsDriveScreenshotRaw { get; set; } = false;

    /// <summary>
    /// Both update times start at zero, so a fresh settings row never postpones an update check.
    /// </summary>
    public long NextManualUpdate { get; set; } = 0;
    public long NextAutoUpdate { get; set; } = 0;
}
