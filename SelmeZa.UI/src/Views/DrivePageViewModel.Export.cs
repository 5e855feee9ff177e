/*
 * Exports the viewed drive as a PNG screenshot, a clipboard image or a report file. Each save asks
 * for a path with a save dialog, writes the file, then stores the file's folder as the report
 * folder in settings and fires a telemetry event. Save failures are logged and shown in an error
 * dialog. A clipboard failure only logs and returns false.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Input.Platform;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Microsoft.Extensions.Logging;
using SelmeZa.BL.DriveReports;
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Properties;
using SelmeZa.Infrastructure.Comparers;
using SelmeZa.UI.Controls.FilePicker;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views;

public partial class DrivePageViewModel : NavigationBase
{
    /// <summary>
    /// These shared comparers differ only in their second constructor flag.
    /// </summary>
    private static readonly DeviceInfoComparer __SameDriveComparer = new DeviceInfoComparer(false, false);
    private static readonly DeviceInfoComparer __SamePartitionsComparer = new DeviceInfoComparer(false, true);
    private static readonly TimeSpan LastSnapshotDelay = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan NoteSaveDelay = TimeSpan.FromSeconds(1);

    private async Task SaveScreenshotAsPngAsync(Bitmap bitmap, TopLevel topLevel)
    {
        var path = await SaveFileDialogHelper.PickAsync(topLevel,
            __WinPEService,
            StringConstants.DriveScreenshot_SaveCaption,
            GetReportFolder(),
            DriveReportBuilder.GetScreenshotFileName(DeviceInfo),
            ".png",
            "PNG");

        // With no path, nothing is written, and the settings and telemetry stay unchanged.
        if (!path.HasText())
            return;

        try
        {
            bitmap.Save(path);
            // This runs only after the bitmap was saved, so a failed save leaves the remembered
            // folder as it was.
            __ApplicationSettingsRepository.ModifyAndNotify(x => x.DriveReportFolder = Path.GetDirectoryName(path));
            __TelemetryService.FireEvent(DriveTelemetry.Create("Drive_Screenshot_Save_Png", DeviceInfo));
        }
        catch (Exception e)
        {
            __Logger.LogWarning(e, "Can't save the screenshot to {Path}", path);
            await __DialogService.ShowError(string.Format(StringConstants.DriveScreenshot_SaveFailed, e.Message));
        }
    }

    /// <summary>
    /// Returns false, with no dialog, when there is no top level or clipboard or when setting the
    /// bitmap throws.
    /// </summary>
    private async Task<bool> CopyScreenshotToClipboardAsync(Bitmap bitmap, TopLevel topLevel)
    {
        var clipboard = topLevel?.Clipboard;
        if (clipboard is null)
            return false;

        try
        {
            await clipboard.SetBitmapAsync(bitmap);
            __TelemetryService.FireEvent(DriveTelemetry.Create("Drive_Screenshot_Copy_Image", DeviceInfo));
            return true;
        }
        catch (Exception e)
        {
            __Logger.LogInformation($"Can't copy the screenshot to clipboard. Error => {e}");
            return false;
        }
    }

    private async Task SaveReportAsync(DriveReportFormat format, TopLevel topLevel)
    {
        // Stops before the dialog, because the file name and the report both need the device.
        if (DeviceInfo is null)
            return;

        var extension = DriveReportWriter.GetFileExtension(format);
        var path = await SaveFileDialogHelper.PickAsync(topLevel,
            __WinPEService,
            StringConstants.Report_SaveCaption,
            GetReportFolder(),
            DriveReportBuilder.GetDefaultFileName(DeviceInfo),
            extension,
            format == DriveReportFormat.Json ? "JSON" : "Text");

        if (!path.HasText())
            return;

        // A locked state wins over everything else. If the device is not being written, the state
        // is Sanitizing when sanitize is reported and Readable otherwise. If it is being written,
        // the state is Erasing while an erase runs and Overwritten otherwise. For example,
        // unlocked, being written and no erase running gives Overwritten.
        var input = new DriveReportInput
        {
            Device = DeviceInfo,
            Details = Details,
            ViewedSnapshot = ViewedSnapshot,
            History = History.Items.Select(it => it.Snapshot).ToList(),
            TaskCounts = new DriveTaskCounts(CloneCount, BackupCount, RestoreCount, EraseCount),
            Note = CanHaveNote ? NoteText : null,
            PartitionsState = ArePartitionsLocked
                ? DrivePartitionsState.Locked
                : !IsDeviceBeingWritten
                    ? IsSanitizeReported ? DrivePartitionsState.Sanitizing : DrivePartitionsState.Readable
                    : IsEraseRunning ? DrivePartitionsState.Erasing : DrivePartitionsState.Overwritten,
            IsDriveBeingErased = IsFirmwareEraseRunning
        };
        // The history section counts as expanded only when history is shown and its list is
        // expanded.
        var options = new DriveReportOptions(IsEraseExpanded,
            IsSmartExpanded,
            ShowsHistory && History.IsExpanded,
            IsAdvancedExpanded);

        try
        {
            // The report is built on the calling thread with a UTC timestamp. Only the file write
            // moves to a background task.
            var report = DriveReportBuilder.Build(input, options, DateTime.UtcNow);
            await Task.Run(() => DriveReportWriter.WriteToFile(report, format, path));
            __ApplicationSettingsRepository.ModifyAndNotify(x => x.DriveReportFolder = Path.GetDirectoryName(path));
            FireTelemetry("Drive_Save_Report", "Format", format.ToString());
        }
        catch (Exception e)
        {
            __Logger.LogWarning(e, "Can't save the drive report to {Path}", path);
            await __DialogService.ShowError(string.Format(StringConstants.Report_SaveFailed, e.Message));
        }
    }
}
