using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB.Snapshots;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.Snapshots;
using SelmeZa.UI.Views.Base;
using SelmeZa.UI.Views.DriveHistory;

namespace SelmeZa.UI.Views;

public partial class DrivePageViewModel : NavigationBase
{

    async Task LoadDeviceOnlineState()
    {
        if (DeviceInfo == null)
        {
            IsDeviceOnlineLoading = false;
            return;
        }

        // This is reset first so a drive that was removable does not lend its state to the next
        // drive while that drive's answer is pending.
        IsRemovableMedia = false;
        if (IsEmulatorDevice)
        {
            IsDeviceOnline = true;
            IsDeviceOnlineLoading = false;
            return;
        }

        var devicePath = DeviceInfo.DevicePath;
        var deviceNumber = DeviceInfo.DeviceNumber;
        IsDeviceOnlineLoading = true;
        try
        {
            var isRemovableMedia = await Task.Run(() => __RemovableMediaService.IsRemovableMedia(deviceNumber));
            // The row can have moved to another drive while Windows answered, and then its state is not ours.
            if (DeviceInfo?.DevicePath != devicePath)
                return;

            // Removable-media state is applied before the online read starts, so the online check
            // can fail or return null and this value still stands.
            IsRemovableMedia = isRemovableMedia;

            // A null answer leaves IsDeviceOnline at whatever it was before; only the loading flag
            // is cleared, in the finally block.
            var isOnline = await Task.Run(() => __DiskOnlineStateService.IsOnline(deviceNumber));
            if (isOnline == null)
            {
                __Logger.LogWarning("Windows did not report whether disk {DeviceNumber} is online.", deviceNumber);
                return;
            }

            if (DeviceInfo?.DevicePath == devicePath)
                IsDeviceOnline = isOnline.Value;
        }
        catch (Exception e)
        {
            __Logger.LogWarning(e, "Failed to read disk online state.");
        }
        finally
        {
            // Only the read for the drive still shown may clear the loading flag, because a newer
            // read for another drive owns it now.
            if (DeviceInfo?.DevicePath == devicePath)
                IsDeviceOnlineLoading = false;
        }
    }

    async Task LoadPageData()
    {
        // The generation is captured before any await, so the history load below is skipped if the
        // page moved to another drive meanwhile.
        var generation = __DeviceGeneration;
        var device = DeviceInfo?.Model;

        try
        {
            if (ShowsHistory)
                History.Refresh();

            // A failure in either load lands in the catch, and the history still loads afterwards
            // for the same drive.
            await Task.WhenAll(LoadDeviceOnlineState(), LoadDetails());
        }
        catch (Exception e)
        {
            __Logger.LogError(e, "Drive page of {Model}: online state or details failed to load", device);
        }

        if (ShowsHistory && generation == __DeviceGeneration)
            await History.Load();
    }

    /// <summary>The local SelmeZa process that is writing this drive, or null.</summary>
    IProcess ProcessOnDevice => __DeviceId == null
        ? null
        : __RunningProcessesService.GetProcess(null, __DeviceId);

    /// <summary>
    /// True while something is writing the drive: this program's process on it, or an erase that another
    /// `SelmeZaCLI` process on this machine is running.
    /// </summary>
    bool IsDeviceBeingWritten => ProcessOnDevice != null || __IsFirmwareEraseRunningInAnotherProcess;

    /// <summary>True while the running writing is an erase, of any kind.</summary>
    bool IsEraseRunning => ProcessOnDevice?.Type == ProcessType.Erase ||
                           __IsFirmwareEraseRunningInAnotherProcess;

    /// <summary>Why the drive does not answer, in the drive's own words.</summary>
    public string PartitionsUnreadableText => !ArePartitionsLocked
        ? !IsEraseRunning
            ? !IsSanitizeReported
                ? StringConstants.Partitions_Overwritten
                : StringConstants.Partitions_Sanitizing
            : StringConstants.Partitions_Erasing
        : StringConstants.Partitions_Locked;

    /// <summary>The local writing process worth opening the progress view for, otherwise null.</summary>
    IProcess ProcessToOpen
    {
        get
        {
            var process = ProcessOnDevice;
            return process is { Status: ProcessStatus.Running } ? process : null;
        }
    }

    /// <summary>True while the banner's "progress" link leads anywhere.</summary>
    public bool ShowsProgressLink => ProcessToOpen != null;

    /// <summary>True while a top banner explains an erase's progress is read from another process.</summary>
    public bool ShowsErasedByCliNote => __IsFirmwareEraseRunningInAnotherProcess;

    void OnRunningProcessesUpdated(object sender, IEnumerable<IProcess> processes) =>
        PostInUIThread(() =>
        {
            NotifyTaskOnDriveChanged();
            OnPropertyChanged(nameof(ShowsProgressLink));
            FollowDriveBusyState();
        });

    async Task LoadDetails()
    {
        // Each read replaces the last one: cancelling it stops its late details and its snapshot
        // preview from landing on this read.
        CancelDetailsLoading();
        __DetailsCancellation = new CancellationTokenSource();
        var token = __DetailsCancellation.Token;
        var generation = __DeviceGeneration;

        // The erase writes the drive itself, so the drive is not read while it runs.
        if (IsFirmwareEraseRunning)
        {
            IsDetailsLoading = false;
            await ShowKnownDetails(token);
            return;
        }

        IsDetailsLoading = true;
        // This is not awaited; it runs on its own timer and backs off once live details or a
        // viewed snapshot exist.
        ShowLastSnapshotWhileReading(generation, token);
        try
        {
            // The service can answer before everything is read, and keeps reading the rest on a background task.
            var details = await __DeviceDetailsService.GetDetails(DeviceInfo, token);
            if (!token.IsCancellationRequested)
            {
                ApplyLiveDetails(details);
                // Busy or partial answers get a second, late apply, so the page fills in without
                // the user reading the drive again.
                if (details.LimitationReason == LimitationReason.DriveBusy || details.IsReadingMore)
                    LoadLateDetails(DeviceInfo, generation, token);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            __Logger.LogWarning($"Can't read drive details. Error => {e}");
            if (!token.IsCancellationRequested)
                ApplyLiveDetails(DeviceDetails.Unavailable(LimitationReason.FetchFailed));
        }
        finally
        {
            // A cancelled read leaves the loading state to the read that replaced it.
            if (!token.IsCancellationRequested)
                IsDetailsLoading = false;
        }
    }

    /// <summary>
    /// This is async void so it runs detached from LoadDetails; every exception is caught here
    /// because nothing awaits it.
    /// </summary>
    async void LoadLateDetails(DeviceInfo device, int generation, CancellationToken token)
    {
        try
        {
            var details = await __DeviceDetailsService.WaitForDetails(device, token);
            // Both checks are needed: the token covers a replaced read, and the generation covers
            // a drive switch on the same read.
            if (!token.IsCancellationRequested && generation == __DeviceGeneration)
                ApplyLiveDetails(details);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            __Logger.LogWarning($"Can't read drive details. Error => {e}");
        }
    }

    /// <summary>Sets the page on a live read's details.</summary>
    void ApplyLiveDetails(DeviceDetails details)
    {
        FinishReadingFreedDrive();

        // A busy answer does not replace a previewed snapshot, because the snapshot holds more
        // than the busy drive can report now.
        var rememberPastMoment = IsPreviewingLastSnapshot && details.LimitationReason == LimitationReason.DriveBusy;
        // && binds tighter than ||, so this means "a snapshot picked by the user" or "a preview to
        // keep". In both cases the live details are held aside and the page is left alone.
        if (ViewedSnapshot != null && !IsPreviewingLastSnapshot || rememberPastMoment)
        {
            __CurrentDetails = details;
            CountChangedSince();
        }
        else
        {
            // The preview flag is cleared before ViewedSnapshot, so notifications that depend on
            // both never see a preview with no snapshot.
            IsPreviewingLastSnapshot = false;
            ViewedSnapshot = null;
            Details = details;
        }
    }

    /// <summary>Puts the newest snapshot of the drive up, when its reads drag on.</summary>
    /// <remarks>The live details replace it when they land.</remarks>
    async void ShowLastSnapshotWhileReading(int generation, CancellationToken token)
    {
        try
        {
            // If the live read finishes before the delay, the cancellation or the Details check
            // stops the preview from flashing up.
            await Task.Delay(LastSnapshotDelay, token);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        // Each condition means the preview is not wanted: there is no history, live details
        // already came, a snapshot is already shown, or the drive changed.
        if (!ShowsHistory || Details != null || ViewedSnapshot != null || generation != __DeviceGeneration)
            return;

        // Failed reads are skipped so the preview always shows a complete reading; MaxBy returns
        // null when no such snapshot exists.
        var latest = History.Items.Select(it => it.Snapshot)
            .Where(it => it.Failure == DriveReadFailure.None)
            .MaxBy(it => it.ReadAtUtc);
        if (latest == null)
            return;

        // Clearing this makes GetLiveDetails read the drive again instead of using details from
        // before the preview.
        __CurrentDetails = null;
        IsPreviewingLastSnapshot = true;
        ViewedSnapshot = latest;
        Details = SnapshotDetails.Apply(latest, __CurrentDetails);
    }

    /// <summary>Shows the details a drive already has, without switching anything on it.</summary>
    async Task ShowKnownDetails(CancellationToken token)
    {
        DeviceDetails details;
        try
        {
            details = await __DeviceDetailsService.GetKnownDetails(DeviceInfo, token);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception e)
        {
            __Logger.LogWarning($"Can't show the known details of a busy drive. Error => {e}");
            // A failed lookup still gives the page a value, so it does not stay blank while the
            // erase runs.
            details = DeviceDetails.Unavailable(LimitationReason.FetchFailed);
        }

        if (token.IsCancellationRequested)
            return;

        // A snapshot the user picked stays on screen; only a preview gives way to the known
        // details.
        if (IsViewingSnapshot && !IsPreviewingLastSnapshot)
            __CurrentDetails = details;
        else
        {
            IsPreviewingLastSnapshot = false;
            ViewedSnapshot = null;
            Details = details;
        }
    }

    /// <summary>The live drive, wherever a snapshot is being looked at in its place instead.</summary>
    async Task<DeviceDetails> GetLiveDetails()
    {
        var device = DeviceInfo;
        // While a snapshot is shown, Details holds the snapshot, so the live copy is taken from
        // __CurrentDetails.
        var live = ViewedSnapshot != null ? __CurrentDetails : Details;
        live ??= await __DeviceDetailsService.GetDetails(device);
        // A partial answer is never returned; the caller waits for the full read.
        return live.IsReadingMore
            ? await __DeviceDetailsService.WaitForDetails(device)
            : live;
    }

    bool ReadEraseExpandedSetting()
    {
        try
        {
            var settings = __ApplicationSettingsRepository.FindLastOrCreate();
            return settings.IsDriveEraseCapabilitiesExpanded;
        }
        catch (Exception e)
        {
            __Logger.LogWarning($"Can't read the erase section state. Error => {e}");
            return false;
        }
    }

    bool ReadSelfTestsExpandedSetting()
    {
        try
        {
            var settings = __ApplicationSettingsRepository.FindLastOrCreate();
            return settings.IsDriveSelfTestsExpanded;
        }
        catch (Exception e)
        {
            __Logger.LogWarning($"Can't read the self-tests section state. Error => {e}");
            return false;
        }
    }

    /// <summary>Whether a Seagate drive's FARM section is shown expanded, opens by default.</summary>
    bool ReadFarmCheckExpandedSetting()
    {
        try
        {
            var settings = __ApplicationSettingsRepository.FindLastOrCreate();
            return settings.IsDriveSeagateFarmExpanded;
        }
        catch (Exception e)
        {
            __Logger.LogWarning($"Can't read the Seagate FARM section state. Error => {e}");
            // FARM and USB fall back to expanded when settings can't be read; the other sections
            // fall back to collapsed.
            return true;
        }
    }

    bool ReadUsbDetailsExpandedSetting()
    {
        try
        {
            var settings = __ApplicationSettingsRepository.FindLastOrCreate();
            return settings.IsDriveUsbDetailsExpanded;
        }
        catch (Exception e)
        {
            __Logger.LogWarning($"Can't read the USB details section state. Error => {e}");
            return true;
        }
    }

    /// <summary>Whether a drive's SMART section is shown expanded, closes by default.</summary>
    bool ReadSmartExpandedSetting()
    {
        try
        {
            var settings = __ApplicationSettingsRepository.FindLastOrCreate();
            return settings.IsDriveSmartExpanded;
        }
        catch (Exception e)
        {
            __Logger.LogWarning($"Can't read the SMART section state. Error => {e}");
            return false;
        }
    }

    bool ReadSerialVisibleSetting()
    {
        try
        {
            var settings = __ApplicationSettingsRepository.FindLastOrCreate();
            return settings.IsDriveSerialVisible;
        }
        catch (Exception e)
        {
            __Logger.LogWarning($"Can't read the serial visibility. Error => {e}");
            return false;
        }
    }

    void CancelDetailsLoading()
    {
        if (__DetailsCancellation == null)
            return;

        // The source is cancelled before it is disposed, so pending awaits on its token stop and
        // cannot run later.
        __DetailsCancellation.Cancel();
        __DetailsCancellation.Dispose();
        __DetailsCancellation = null;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The handler is unsubscribed first so a process update cannot post work to a page
            // that is being disposed.
            __RunningProcessesService.ProcessesUpdated -= OnRunningProcessesUpdated;
            CancelDetailsLoading();
        }

        base.Dispose(disposing);
    }

    /// <summary>The longest note, in characters.</summary>
    public int NoteMaxLength => 2000;

    /// <summary>True when this drive can have a note.</summary>
    public bool CanHaveNote => __NoteService.CanHaveNote(DeviceInfo);

    /// <summary>True while the note section shows on this drive - not on an empty adapter.</summary>
    public bool ShowsNoteSection => !IsEmptyAdapter;

    async Task SaveNoteLater(CancellationToken token)
    {
        try
        {
            // Only TaskCanceledException is caught; it is what Task.Delay throws when its token is
            // cancelled.
            await Task.Delay(NoteSaveDelay, token);
        }
        catch (TaskCanceledException)
        {
            return;
        }

        SaveNote();
    }

    /// <summary>Saves the note now, for the drive it was written for - any pending save is taken over.</summary>
    public void SaveNote()
    {
        // A delayed save that is still waiting is cancelled, so the same text is not written a
        // second time.
        __NoteSaveDelay?.Cancel();
        __NoteSaveDelay = null;

        // The note is saved to the drive it was loaded for, not to DeviceInfo, which may already
        // point at another drive.
        if (__NoteDevice != null)
            __NoteService.SetNote(__NoteDevice, NoteText);
    }

    /// <summary>Shows this drive's saved note, saving the one being edited first, on its own drive.</summary>
    void LoadNote()
    {
        // A pending edit is flushed before __NoteDevice changes, or the text would be saved on the
        // new drive.
        if (__NoteSaveDelay != null)
            SaveNote();

        __NoteDevice = CanHaveNote ? DeviceInfo : null;
        // The flag marks this text change as a load, not a user edit.
        __IsLoadingNote = true;
        try
        {
            // A drive with no saved note shows an empty box, not null.
            NoteText = __NoteService.GetNote(__NoteDevice) ?? string.Empty;
        }
        finally
        {
            __IsLoadingNote = false;
        }

        OnPropertyChanged(nameof(CanHaveNote));
        OnPropertyChanged(nameof(ShowsNoteSection));
    }
}
