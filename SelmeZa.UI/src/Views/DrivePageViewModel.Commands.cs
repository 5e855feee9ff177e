/*
 * Backs the drive page's commands: stepping through saved history snapshots, expanding and
 * collapsing sections, copying SMART data and screenshots, saving screenshots and reports, showing
 * popups, and switching a disk online or offline. When a snapshot is shown, the live details are
 * kept in __CurrentDetails so that each snapshot is applied to the live state. Settings reads and
 * writes are wrapped in try/catch blocks that only log, so a failing repository never aborts the
 * UI action. Popups are shown through __DialogService and closed in a finally block. Event
 * handlers attached elsewhere are detached in OnNavigatedFrom.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using SelmeZa.BL.DriveDetails;
using SelmeZa.BL.DriveReports;
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Models;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB;
using SelmeZa.Domain.Entities.DB.Snapshots;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Enums;
using SelmeZa.Domain.Services;
using SelmeZa.UI.Controls.FilePicker;
using SelmeZa.UI.Controls.Modal;
using SelmeZa.UI.Controls.Modal.BasePopups;
using SelmeZa.UI.Controls.Modal.PopupsInnerContent;
using SelmeZa.UI.Helpers;
using SelmeZa.UI.Services;
using SelmeZa.UI.Views.Base;
using SelmeZa.UI.Views.DriveHistory;
using SelmeZa.UI.Views.DriveScreenshot;
using SelmeZa.UI.Views.IdentifyData;

namespace SelmeZa.UI.Views
{
    public partial class DrivePageViewModel : NavigationBase
    {
        /// <summary>
        /// Looks one index before the viewed row in History.Items. It is false when no row is
        /// viewed, when the last snapshot is being previewed, or when the viewed row is the first
        /// item.
        /// </summary>
        private bool CanOpenNewerSnapshot() =>
            GetNeighbourSnapshot(step: -1) != null;

        /// <summary>
        /// Returns the snapshot step rows away from the viewed row, or null when the target index
        /// falls outside the list. For example, with the viewed row at index 2 of 5, step 1 gives
        /// index 3's snapshot, and at index 0, step -1 gives -1 and so null.
        /// </summary>
        private DriveSnapshotEntity GetNeighbourSnapshot(int step)
        {
            HistorySnapshotRowViewModel viewedRow = ViewedSnapshotRow;
            if (viewedRow == null || IsPreviewingLastSnapshot)
                return null;

            // IndexOf yields -1 when the viewed row is no longer in the list, so a step of 1 then
            // lands on index 0 and returns the first item's snapshot.
            int index = History.Items.ToList().IndexOf(viewedRow) + step;
            return index >= 0 && index < History.Items.Count
                ? History.Items[index].Snapshot
                : null;
        }

        /// <summary>
        /// A null snapshot is ignored. Otherwise the page switches out of live view and shows the
        /// snapshot's details merged onto the live details.
        /// </summary>
        private void ShowSnapshot(DriveSnapshotEntity snapshot)
        {
            if (snapshot == null)
                return;
            // Only the first switch away from live view saves Details. Later switches between
            // snapshots keep that saved copy, so each snapshot is applied to the live details
            // rather than to the previously shown snapshot.
            if (ViewedSnapshot == null)
                __CurrentDetails = Details;

            IsPreviewingLastSnapshot = false;
            ViewedSnapshot = snapshot;
            // __CurrentDetails, not the current Details, is the base, because Details may already
            // hold another snapshot's view.
            Details = SnapshotDetails.Apply(snapshot, __CurrentDetails);
            // This is async void, so it runs without being awaited and ShowSnapshot returns before
            // the count is known.
            CountChangedSince();
        }

        /// <summary>
        /// For a past snapshot, counts the rows that changed between it and the drive's current state.
        /// </summary>
        private async void CountChangedSince()
        {
            // Captured before the await so that a result computed for a snapshot the user has
            // since left can be recognised and dropped.
            DriveSnapshotEntity snapshot = ViewedSnapshot;
            // Reset first, so the UI shows no count while the comparison runs or when it is
            // skipped.
            ChangedSinceCount = null;
            // Skipped when there is no snapshot, while a firmware erase runs, when previewing the
            // last snapshot, or when the live details are missing or still reading more.
            if (snapshot == null || IsFirmwareEraseRunning || IsPreviewingLastSnapshot || __CurrentDetails is not { IsReadingMore: false })
                return;

            try
            {
                DriveSnapshotEntity current = await __SnapshotService.ReadCurrent(DeviceInfo, __CurrentDetails);
                // Reference comparison with ViewedSnapshot discards the result if another snapshot
                // was opened during ReadCurrent.
                if (snapshot == ViewedSnapshot && current != null)
                    ChangedSinceCount = DriveSnapshotComparer.Compare(snapshot, current).ChangedRows.Count;
            }
            catch (Exception ex)
            {
                // Failures are only logged, so ChangedSinceCount stays null.
                __Logger.LogWarning("Can't compare the snapshot with the live drive. Error => {Exception}", ex);
            }
        }

        /// <summary>
        /// Detaches every handler from the device, unreadable-drive, history and process sources,
        /// so they stop calling into this page, and cancels any pending details load before the
        /// base navigation cleanup.
        /// </summary>
        public override void OnNavigatedFrom()
        {
            __DeviceObserverService.DevicesChanged -= OnDevicesListChanged;
            __DeviceObserverService.LockStatesChanged -= OnLockStatesChanged;
            __UnreadableDrives.Changed -= OnUnreadableDrivesChanged;
            History.SnapshotOpened -= OnSnapshotOpened;
            History.PropertyChanged -= OnHistoryPropertyChanged;
            __RunningProcessesService.ProcessesUpdated -= OnRunningProcessesUpdated;
            CancelDetailsLoading();

            base.OnNavigatedFrom();
        }

        /// <summary>
        /// When FollowFirmwareEraseOfAnotherProcess returns true, the reload is skipped.
        /// </summary>
        [RelayCommand]
        public async Task RefreshDetails()
        {
            if (FollowFirmwareEraseOfAnotherProcess())
                return;

            await LoadDetails();
        }

        /// <summary>
        /// Expands/collapses the advanced section. Unlike the other sections, this state isn't persisted.
        /// </summary>
        [RelayCommand]
        public void ToggleAdvanced()
        {
            IsAdvancedExpanded = !IsAdvancedExpanded;
        }

        /// <summary>
        /// Flips the section first and then persists it. If saving fails, the warning is logged and
        /// the new state stays on screen for this session only.
        /// </summary>
        [RelayCommand]
        public void ToggleErase()
        {
            IsEraseExpanded = !IsEraseExpanded;
            try
            {
                // FindLastOrCreate followed by Update writes the flag into the latest settings
                // row, or into a new one when none exists.
                ApplicationSettingsEntity settings = __ApplicationSettingsRepository.FindLastOrCreate();
                settings.IsDriveEraseCapabilitiesExpanded = IsEraseExpanded;
                __ApplicationSettingsRepository.Update(settings);
            }
            catch (Exception ex)
            {
                __Logger.LogWarning("Can't save the erase section state. Error => {Exception}", ex);
            }
        }

        [RelayCommand]
        public void ToggleSelfTests()
        {
            // Same flip-then-persist pattern as ToggleErase, stored in IsDriveSelfTestsExpanded.
            IsSelfTestsExpanded = !IsSelfTestsExpanded;
            try
            {
                ApplicationSettingsEntity settings = __ApplicationSettingsRepository.FindLastOrCreate();
                settings.IsDriveSelfTestsExpanded = IsSelfTestsExpanded;
                __ApplicationSettingsRepository.Update(settings);
            }
            catch (Exception ex)
            {
                __Logger.LogWarning("Can't save the self-tests section state. Error => {Exception}", ex);
            }
        }

        [RelayCommand]
        public void ToggleFarmCheck()
        {
            // The FARM check state is stored in IsDriveSeagateFarmExpanded.
            IsFarmCheckExpanded = !IsFarmCheckExpanded;
            try
            {
                ApplicationSettingsEntity settings = __ApplicationSettingsRepository.FindLastOrCreate();
                settings.IsDriveSeagateFarmExpanded = IsFarmCheckExpanded;
                __ApplicationSettingsRepository.Update(settings);
            }
            catch (Exception ex)
            {
                __Logger.LogWarning("Can't save the Seagate FARM section state. Error => {Exception}", ex);
            }
        }

        [RelayCommand]
        public void ToggleUsbDetails()
        {
            // Same pattern, stored in IsDriveUsbDetailsExpanded.
            IsUsbDetailsExpanded = !IsUsbDetailsExpanded;
            try
            {
                ApplicationSettingsEntity settings = __ApplicationSettingsRepository.FindLastOrCreate();
                settings.IsDriveUsbDetailsExpanded = IsUsbDetailsExpanded;
                __ApplicationSettingsRepository.Update(settings);
            }
            catch (Exception ex)
            {
                __Logger.LogWarning("Can't save the USB details section state. Error => {Exception}", ex);
            }
        }

        [RelayCommand]
        public void ToggleSmart()
        {
            // Same pattern, stored in IsDriveSmartExpanded.
            IsSmartExpanded = !IsSmartExpanded;
            try
            {
                ApplicationSettingsEntity settings = __ApplicationSettingsRepository.FindLastOrCreate();
                settings.IsDriveSmartExpanded = IsSmartExpanded;
                __ApplicationSettingsRepository.Update(settings);
            }
            catch (Exception ex)
            {
                __Logger.LogWarning("Can't save the SMART section state. Error => {Exception}", ex);
            }
        }

        [RelayCommand]
        public void ToggleSerialVisibility()
        {
            // Serial visibility is remembered across sessions in the same way as the expanders.
            IsSerialVisible = !IsSerialVisible;
            try
            {
                ApplicationSettingsEntity settings = __ApplicationSettingsRepository.FindLastOrCreate();
                settings.IsDriveSerialVisible = IsSerialVisible;
                __ApplicationSettingsRepository.Update(settings);
            }
            catch (Exception ex)
            {
                __Logger.LogWarning("Can't save the serial visibility. Error => {Exception}", ex);
            }
        }

        /// <summary>
        /// These FARM properties are recomputed from Details on every read and hold no state of
        /// their own.
        /// </summary>
        public bool ShowsFarmCheck => SeagateFarmFormatter.ShowsFarmCheck(Details);

        public bool IsFarmConsistent => SeagateFarmFormatter.IsConsistent(Details);

        public string FarmVerdict => SeagateFarmFormatter.FormatVerdict(Details);

        public string FarmSummary => SeagateFarmFormatter.FormatSummary(Details);

        /// <summary>
        /// The rows depend on IsSerialMasked as well as on Details.
        /// </summary>
        public IReadOnlyList<FarmComparisonRowView> FarmComparisonRows
            => SeagateFarmFormatter.GetComparisonRows(Details, IsSerialMasked);

        /// <summary>
        /// Copies only the ATA and NVMe tables that are currently shown on the page.
        /// </summary>
        [RelayCommand]
        public Task CopyAllSmartAttributes() =>
            CopySmartAttributes(GetShownSmartAttributes());

        /// <summary>
        /// Copies the given ATA and NVMe SMART attributes to the clipboard, each table as its own
        /// block separated by a blank line.
        /// </summary>
        public Task CopySmartAttributes(IEnumerable<object> attributes)
        {
            // A null sequence becomes an empty list. Materialising it lets both OfType filters
            // below read the same items.
            List<object> items = attributes?.ToList() ?? [];

            // Each formatter receives only items of its own type, and both format temperatures in
            // Temperatures.UserScale.
            string[] parts =
            [
                DeviceDetailsFormatter.FormatSmartAttributesForClipboard(
                    items.OfType<SmartAttributeInfo>(), Temperatures.UserScale),
                DeviceDetailsFormatter.FormatNvmeSmartAttributesForClipboard(
                    items.OfType<NvmeSmartAttributeInfo>(), Temperatures.UserScale)
            ];

            // Empty blocks are dropped before joining, so a single table produces no stray blank
            // lines. When both blocks are empty, the joined string is empty and CopyToClipboard
            // does nothing.
            return CopyToClipboard(string.Join(Environment.NewLine + Environment.NewLine,
                parts.Where(it => it.HasText())));
        }

        /// <summary>
        /// ATA attributes come before NVMe ones. If neither table is shown, the sequence is empty.
        /// </summary>
        private IEnumerable<object> GetShownSmartAttributes()
        {
            IEnumerable<object> attributes = [];
            if (ShowsAtaSmartTable)
                attributes = attributes.Concat(SmartAttributes);
            if (ShowsNvmeSmartTable)
                attributes = attributes.Concat(NvmeSmartAttributes);

            return attributes;
        }

        private Task CopyToClipboard(string text)
        {
            // Text that is null, empty or otherwise fails HasText is never sent to the clipboard.
            if (!text.HasText())
                return Task.CompletedTask;

            // The catch covers only exceptions thrown synchronously when the call starts. A fault
            // in the returned task reaches the caller's await.
            try
            {
                return DesktopAppHelper.SetToClipboardTextAsync(text);
            }
            catch (Exception ex)
            {
                __Logger.LogInformation("Can't copy to clipboard. Error => {Exception}", ex);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Sends telemetry with the health verdict and the WinPE flag before anything else. Under
        /// WinPE it shows a QR code popup; otherwise it opens the help page through the shell.
        /// </summary>
        [RelayCommand]
        private async Task OpenHealthStatusHelp()
        {
            bool isRunningInWinPE = __WinPEService.IsRunningInWinPE();
            TelemetryEvent telemetry = DriveTelemetry.Create("Drive_Health_Status_Help", DeviceInfo);
            telemetry.WithProperty("Verdict", HealthAssessment.Verdict.ToString());
            telemetry.WithProperty("IsWinPE", isRunningInWinPE.ToString());
            __TelemetryService.FireEvent(telemetry);

            if (isRunningInWinPE)
            {
                await ShowQrCode(new QrCodePopupContent
                {
                    Caption = StringConstants.DriveDetails_HealthStatusHelpTooltip,
                    Description = StringConstants.WinPE_HealthStatusHelp,
                    Address = "diskhealth.example/health-status",
                    QrCodeGeometryKey = "HealthStatusQrCodeGeometry"
                });
            }
            else
            {
                // UseShellExecute lets the system's registered handler open the address instead of
                // treating it as an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "https://diskhealth.example/health-status/?ref=desktop_app",
                    UseShellExecute = true,
                });
            }
        }

        [RelayCommand]
        private void OpenWebsite()
        {
            // Under WinPE this command does nothing.
            if (!__WinPEService.IsRunningInWinPE())
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "https://diskhealth.example/?ref=desktop_app",
                    UseShellExecute = true,
                });
            }
        }

        [RelayCommand]
        private async Task OpenScreenshotMode()
        {
            // Without a device, no popup is built.
            if (DeviceInfo == null)
                return;

            var popup = new PopupBuilder()
                .WithCaption(StringConstants.DriveScreenshot_Caption)
                .WithSecondaryButtonName(StringConstants.DriveCompare_Close)
                .WithInnerTemplateName("DriveScreenshotPopupTemplate")
                .WithViewModel(new DriveScreenshotViewModel(this))
                .BuildActionPopup<DriveScreenshotViewModel>();
            // The "compact" class is added after building, so the popup's styles can match it.
            popup.Classes.Add("compact");

            __TelemetryService.FireEvent(DriveTelemetry.Create("Drive_Screenshot", DeviceInfo));

            try
            {
                // CloseDialog in the finally block runs whether ShowDialog returns normally or
                // throws.
                await __DialogService.ShowDialog(popup);
            }
            finally
            {
                __DialogService.CloseDialog();
            }
        }

        /// <summary>
        /// SMART display mode and the raw-value toggle, persisted like the expanders above.
        /// </summary>
        public (bool IsFullSmart, bool IsRaw) ReadScreenshotModes()
        {
            try
            {
                ApplicationSettingsEntity settings = __ApplicationSettingsRepository.FindLastOrCreate();
                return (settings.IsDriveScreenshotFullSmart, settings.IsDriveScreenshotRaw);
            }
            catch (Exception ex)
            {
                __Logger.LogWarning("Can't read the screenshot modes. Error => {Exception}", ex);
                // If reading fails, both modes default to false.
                return (false, false);
            }
        }

        /// <summary>
        /// Both modes are written in one update, so they are saved or lost together.
        /// </summary>
        public void SaveScreenshotModes(bool isFullSmart, bool isRaw)
        {
            try
            {
                ApplicationSettingsEntity settings = __ApplicationSettingsRepository.FindLastOrCreate();
                settings.IsDriveScreenshotFullSmart = isFullSmart;
                settings.IsDriveScreenshotRaw = isRaw;
                __ApplicationSettingsRepository.Update(settings);
            }
            catch (Exception ex)
            {
                __Logger.LogWarning("Can't save the screenshot modes. Error => {Exception}", ex);
            }
        }

        /// <summary>
        /// Returns false for a null bitmap or top level, or on any error. Otherwise the bitmap is
        /// written to a temporary PNG, placed on the clipboard as a file reference rather than
        /// pixel data, and true is returned.
        /// </summary>
        public async Task<bool> CopyScreenshot(Avalonia.Media.Imaging.Bitmap bitmap, TopLevel topLevel)
        {
            if (bitmap == null || topLevel == null)
                return false;

            // ChangeExtension only alters the returned path string, giving a .png name derived
            // from a fresh temp file name.
            var filePath = Path.ChangeExtension(Path.GetTempFileName(), ".png");
            try
            {
                bitmap.Save(filePath);
                DataObject dataObject = new();
                dataObject.Set(DataFormats.Files, new[] { await topLevel.StorageProvider.TryGetFileFromPathAsync(new Uri(filePath)) });
                await topLevel.Clipboard.SetDataObjectAsync(dataObject);
                __TelemetryService.FireEvent(DriveTelemetry.Create("Drive_Screenshot_Copy", DeviceInfo));
                return true;
            }
            catch (Exception ex)
            {
                __Logger.LogWarning(ex, "Can't copy the screenshot as an image");
                return false;
            }
            finally
            {
                // Failures to delete the temp file are only traced, so they never change the
                // method's return value.
                try
                {
                    if (File.Exists(filePath))
                        File.Delete(filePath);
                }
                catch (Exception ex)
                {
                    __Logger.LogTrace(ex, "Can't delete the screenshot temp file. {FilePath}", filePath);
                }
            }
        }

        /// <summary>
        /// An empty path from the picker means the dialog was cancelled. The starting folder comes
        /// from GetReportFolder, and after a successful save the chosen folder is stored as
        /// DriveReportFolder, which report saving shares.
        /// </summary>
        public async Task SaveScreenshot(Avalonia.Media.Imaging.Bitmap bitmap, TopLevel topLevel)
        {
            string path = await SaveFileDialogHelper.PickAsync(
                topLevel,
                __WinPEService,
                StringConstants.DriveScreenshot_SaveCaption,
                GetReportFolder(),
                DriveReportBuilder.GetScreenshotFileName(DeviceInfo),
                ".png",
                "PNG");
            if (!path.HasText())
                return;

            try
            {
                bitmap.Save(path);
                __ApplicationSettingsRepository.ModifyAndNotify(it =>
                    it.DriveReportFolder = Path.GetDirectoryName(path));
                __TelemetryService.FireEvent(DriveTelemetry.Create("Drive_Screenshot_Save_Png", DeviceInfo));
            }
            catch (Exception ex)
            {
                __Logger.LogWarning(ex, "Can't save the screenshot to {Path}", path);
                // The error dialog shows the exception message inserted into the localised format
                // string.
                await __DialogService.ShowError(string.Format(StringConstants.DriveScreenshot_SaveFailed, ex.Message));
            }
        }

        [RelayCommand]
        private async Task ShowIdentifyData()
        {
            // NVMe identify data takes precedence. ATA data is used only when it has at least 512
            // bytes, and with neither the command does nothing.
            IdentifyDataViewModel context = Details?.NvmeIdentify != null
                ? new IdentifyDataViewModel(Details.NvmeIdentify)
                : Details?.AtaIdentify is { Length: >= 512 }
                    ? new IdentifyDataViewModel(Details.AtaIdentify)
                    : null;

            if (context == null)
                return;

            var popup = new PopupBuilder()
                .WithCaption(StringConstants.IdentifyData_Caption)
                .WithPrimaryButtonName(StringConstants.Copy)
                .WithSecondaryButtonName(StringConstants.DriveCompare_Close)
                .WithInnerTemplateName("IdentifyDataPopupTemplate")
                .WithViewModel(context)
                .BuildActionPopup<IdentifyDataViewModel>();
            // The "denseContent" class is added after building, so the popup's styles can match
            // it.
            popup.Classes.Add("denseContent");

            __TelemetryService.FireEvent(DriveTelemetry.Create("Drive_Show_Id_Data", DeviceInfo));

            try
            {
                await __DialogService.ShowDialog(popup);
            }
            finally
            {
                __DialogService.CloseDialog();
            }
        }

        /// <summary>
        /// Picks a path with the extension and filter label of the chosen format, builds the report
        /// from the page state, writes it, and remembers the folder. Cancelling the picker or
        /// having no device does nothing.
        /// </summary>
        public async Task SaveReport(DriveReportFormat format, TopLevel topLevel)
        {
            if (DeviceInfo == null)
                return;

            string extension = DriveReportWriter.GetFileExtension(format);
            string path = await SaveFileDialogHelper.PickAsync(
                topLevel,
                __WinPEService,
                StringConstants.Report_SaveCaption,
                GetReportFolder(),
                DriveReportBuilder.GetDefaultFileName(DeviceInfo),
                extension,
                format == DriveReportFormat.Json ? "JSON" : "Text");
            if (!path.HasText())
                return;

            // PartitionsState is chosen in this order: Locked, then being written (Erasing if an
            // erase runs, otherwise Overwritten), then Sanitizing, then Readable. For example,
            // unlocked, being written and with no erase running gives Overwritten.
            var input = new DriveReportInput
            {
                Device = DeviceInfo,
                Details = Details,
                ViewedSnapshot = ViewedSnapshot,
                History = History.Items.Select(it => it.Snapshot).ToList(),
                TaskCounts = new DriveTaskCounts(CloneCount, BackupCount, RestoreCount, EraseCount),
                Note = CanHaveNote ? NoteText : null,
                PartitionsState = ArePartitionsLocked ? DrivePartitionsState.Locked :
                    IsDeviceBeingWritten ? (IsEraseRunning ? DrivePartitionsState.Erasing : DrivePartitionsState.Overwritten) :
                    IsSanitizeReported ? DrivePartitionsState.Sanitizing :
                    DrivePartitionsState.Readable,
                IsDriveBeingErased = IsFirmwareEraseRunning
            };
            // The report mirrors the expanded sections. History is included only when it is both
            // shown and expanded.
            var options = new DriveReportOptions(IsEraseExpanded, IsSmartExpanded,
                ShowsHistory && History.IsExpanded, IsAdvancedExpanded);

            try
            {
                DriveReport report = DriveReportBuilder.Build(input, options, DateTime.UtcNow);
                // The file write runs on the thread pool, so the UI thread stays responsive during
                // it.
                await Task.Run(() => DriveReportWriter.WriteToFile(report, format, path));

                // The folder is stored only after a successful write, so a failed save does not
                // change the remembered location.
                __ApplicationSettingsRepository.ModifyAndNotify(it =>
                    it.DriveReportFolder = Path.GetDirectoryName(path));
                FireTelemetry("Drive_Save_Report", "Format", format.ToString());
            }
            catch (Exception ex)
            {
                __Logger.LogWarning(ex, "Can't save the drive report to {Path}", path);
                await __DialogService.ShowError(string.Format(StringConstants.Report_SaveFailed, ex.Message));
            }
        }

        /// <summary>
        /// Records a disk state change as Drive_Set_State with the action name and a Success or
        /// Failed result.
        /// </summary>
        private void FireStateTelemetry(string action, bool isSuccess)
        {
            TelemetryEvent telemetry = DriveTelemetry.Create("Drive_Set_State", DeviceInfo);
            telemetry.WithProperty("Action", action);
            telemetry.WithProperty("Result", isSuccess ? "Success" : "Failed");
            __TelemetryService.FireEvent(telemetry);
        }

        private void FireTelemetry(string name, string property, string value)
        {
            TelemetryEvent telemetry = DriveTelemetry.Create(name, DeviceInfo);
            telemetry.WithProperty(property, value);
            __TelemetryService.FireEvent(telemetry);
        }

        /// <summary>
        /// Uses the saved report folder while it is set and still exists. Otherwise it falls back
        /// to the WinPE initial path under WinPE, or to the Documents path elsewhere. For example,
        /// a saved folder that was later deleted falls back to Documents.
        /// </summary>
        private string GetReportFolder()
        {
            try
            {
                string folder = __ApplicationSettingsRepository.FindLastOrCreate().DriveReportFolder;
                if (folder.HasText() && Directory.Exists(folder))
                    return folder;
            }
            catch (Exception ex)
            {
                __Logger.LogWarning(ex, "Can't read the drive report folder");
            }

            return __WinPEService.IsRunningInWinPE()
                ? __WinPEService.GetInitialPathForWinPE()
                : __DirectoriesService.GetDocumentsPath();
        }

        /// <summary>
        /// Guards run in order. Only a disconnected device or the boot disk report an error;
        /// emulator, loading, writing, unreadable and removable cases return silently.
        /// </summary>
        [RelayCommand]
        private async Task ToggleDiskState()
        {
            if (DeviceInfo == null)
                return;

            if (!IsDeviceConnected)
            {
                await __DialogService.ShowError(StringConstants.DriveDetails_ToggleDiskState_Error);
                return;
            }

            //the boot disk can't be taken offline.
            if (DeviceInfo.IsBoot)
            {
                await __DialogService.ShowError(StringConstants.DriveDetails_ToggleDiskState_DisabledForBoot);
                return;
            }

            if (IsEmulatorDevice)
                return;

            if (IsDeviceOnlineLoading)
                return;

            if (IsDeviceBeingWritten)
                return;

            if (UnreadableReasonOfDevice != UnreadableReason.None)
                return;

            if (IsRemovableMedia)
                return;

            // The path is captured before any await, so the check after SetOnline can detect that
            // the page has moved to another device in the meantime.
            string devicePath = DeviceInfo.DevicePath;
            bool targetOnline = !IsDeviceOnline;

            //taking the disk offline unmounts its volumes, so confirm it first.
            if (!targetOnline && !await ConfirmUnmount(
                StringConstants.DriveDetails_TakeOfflineCaption,
                StringConstants.DriveDetails_TakeOfflineMessage,
                StringConstants.DriveDetails_TakeOffline))
            {
                return;
            }

            string action = targetOnline ? "Online" : "Offline";

            try
            {
                // SetOnline runs off the UI thread. IsDeviceOnline is then set directly, and only
                // if the same device is still shown, so the page does not wait for a device
                // notification.
                await Task.Run(() => __DeviceMountService.SetOnline(devicePath, targetOnline));

                //reflect the change immediately.
                if (DeviceInfo?.DevicePath == devicePath)
                    IsDeviceOnline = targetOnline;

                FireStateTelemetry(action, true);
            }
            catch (Exception ex)
            {
                // On failure the state flag is left unchanged, failure telemetry is sent, and the
                // user sees an error.
                __Logger.LogWarning(ex, "Failed to toggle disk online state.");
                FireStateTelemetry(action, false);

                await __DialogService.ShowError(StringConstants.DriveDetails_ToggleDiskState_Error);
            }
        }

        /// <summary>
        /// Asks for confirmation only when the disk has volumes with drive letters. Returns whether
        /// the request should proceed.
        /// </summary>
        private async Task<bool> ConfirmUnmount(string caption, string messageFormat, string confirmButton)
        {
            // Collects each partition's drive letter, normalised by trimming ':' and '\' and
            // appending ':'. For example, "E:\" and "E" both become "E:".
            List<string> letters = (DeviceInfo?.Partitions ?? Array.Empty<PartitionInfo>())
                .Where(it => it.Letter.HasText())
                .Select(it => it.Letter.TrimEnd(':', '\\') + ":")
                .ToList();

            // With no lettered volumes there is nothing to warn about, so the request proceeds
            // without a dialog.
            if (letters.Count == 0)
                return true;

            // The message format receives a suffix such as " (E:, F:)". Only a Yes result lets the
            // request proceed.
            return await __DialogService.ShowConfirmation(caption,
                string.Format(messageFormat, " (" + string.Join(", ", letters) + ")"),
                confirmButton,
                StringConstants.Cancel) == DialogResult.Yes;
        }
    }
}
