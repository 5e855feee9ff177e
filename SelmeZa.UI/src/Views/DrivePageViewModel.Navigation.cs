/*
 * Backs the drive page with bindable values derived from the current drive details, and handles
 * moving between connected drives and between history snapshots. OnNavigated hooks the device,
 * unreadable-drive, process and history events, then ShowDevice resets per-drive state and bumps a
 * generation counter, so awaited work started for an earlier drive drops its result.
 * UpdateDevicePosition keeps the drive's slot and the device count current whenever the list
 * changes, which drives the previous/next switcher. When another process starts or stops a
 * firmware erase, FollowDriveBusyState raises every dependent property and reloads the page data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using SelmeZa.BL.DriveDetails;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB;
using SelmeZa.Domain.Entities.DB.Snapshots;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Models;
using SelmeZa.Domain.Enums;
using SelmeZa.UI.Helpers;
using SelmeZa.UI.Models;
using SelmeZa.UI.Models.Dashboard;
using SelmeZa.UI.Controls.Selectors;
using SelmeZa.UI.Utils;
using SelmeZa.UI.Views.Base;
using SelmeZa.UI.Views.DriveHistory;
using Microsoft.Extensions.Logging;
using Process = System.Diagnostics.Process;

namespace SelmeZa.UI.Views;

public partial class DrivePageViewModel : NavigationBase
{
    public string TemperatureTimeAboveThreshold => ShowsNvmeDetails ? DeviceDetailsFormatter.FormatTemperatureTimeAboveThreshold(Details) : AtaDetailsFormatter.FormatSctTemperatures(Details, Temperatures.UserScale);
    /// <summary>
    /// True whenever the chosen text is non-empty, so it covers both the NVMe and the ATA SCT
    /// branch, unlike HasTimeAboveTemperatureThreshold, which is limited to NVMe.
    /// </summary>
    public bool HasTemperatureTimeNote => TemperatureTimeAboveThreshold.HasText();
    public bool HasTimeAboveTemperatureThreshold => ShowsNvmeDetails && DeviceDetailsFormatter.HasTimeAboveTemperatureThreshold(Details);

    public string TemperatureTimeTooltip => ShowsNvmeDetails ? StringConstants.DriveDetails_TemperatureTimeAboveTooltip : StringConstants.DriveDetails_SctOverLimitTooltip;

    /// <summary>
    /// Blank for NVMe, which keeps HasSmartStatus false for those drives.
    /// </summary>
    public string SmartStatus => ShowsNvmeDetails ? string.Empty : AtaDetailsFormatter.FormatSmartStatus(Details);

    public bool HasSmartStatus => SmartStatus.HasText();

    public bool IsSmartStatusFailed => AtaDetailsFormatter.IsSmartStatusFailed(Details);

    public string SelfTest => AtaDetailsFormatter.FormatSelfTest(Details);

    public bool HasSelfTest => SelfTest.HasText();

    public string SelfTestTooltip => AtaDetailsFormatter.FormatSelfTestTooltip(Details);

    public bool IsSelfTestFailed => AtaDetailsFormatter.IsSelfTestFailed(Details);

    /// <summary>
    /// The NVMe or ATA formatter is picked by drive kind; the Wearing state maps to warm and
    /// Attention to hot, and any other state leaves both flags false.
    /// </summary>
    private HealthState TemperatureState => ShowsNvmeDetails ? DeviceDetailsFormatter.GetTemperatureState(Details) : AtaDetailsFormatter.GetTemperatureState(Details);

    public bool IsTemperatureWarm => TemperatureState == HealthState.Wearing;

    public bool IsTemperatureHot => TemperatureState == HealthState.Attention;

    public IReadOnlyList<IReadOnlyList<HealthCounterView>> HealthCounters => DeviceDetailsFormatter.GetHealthCounterGroups(Details);

    public bool ShowsNvmeCounters => ShowsNvmeDetails && HasHealth;

    public IReadOnlyList<IReadOnlyList<HealthCounterView>> AtaCounterGroups => AtaDetailsFormatter.GetCounterGroups(Details, LastInspection);

    /// <summary>
    /// Null while a snapshot is being viewed, so ATA counters are compared with history only in the
    /// live view; otherwise it is the newest history snapshot by CreatedAtUtc, or null when history
    /// is empty, since MaxBy yields null on an empty sequence of references.
    /// </summary>
    private DriveSnapshotEntity? LastInspection => ViewedSnapshot != null ? null : History.Items.Select(it => it.Snapshot).MaxBy(it => it.CreatedAtUtc);

    /// <summary>
    /// Only a change of Items matters here: the counter groups depend on LastInspection, and the
    /// snapshot row, the title and the neighbour commands all depend on the history list.
    /// </summary>
    private void OnHistoryPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(History.Items)) return;

        OnPropertyChanged(nameof(AtaCounterGroups));
        OnPropertyChanged(nameof(EnduranceDetails));
        OnPropertyChanged(nameof(HasEnduranceDetails));
        OnPropertyChanged(nameof(ViewedSnapshotRow));
        OnPropertyChanged(nameof(SnapshotTitle));
        OpenOlderSnapshotCommand.NotifyCanExecuteChanged();
        OpenNewerSnapshotCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// An empty USB adapter has no drive behind the bridge, so the bridge banner is suppressed for
    /// it.
    /// </summary>
    public bool ShowsBridgeBanner => !IsEmptyAdapter && DeviceDetailsFormatter.ShowsBridgeBanner(Details);

    public bool IsEmptyAdapter => DeviceInfo?.IsEmptyUsbAdapter ?? false;

    /// <summary>
    /// False when Details is null, because the lifted comparison against Timeout yields false.
    /// </summary>
    public bool ShowsTimeoutNote => Details?.LimitationReason == LimitationReason.Timeout;

    public string BridgeTitle => DeviceDetailsFormatter.FormatBridgeTitle(Details);

    public bool IsSerialFromBridge => DeviceDetailsFormatter.IsSerialFromBridge(Details);

    public bool ShowsNamespaces => DeviceDetailsFormatter.ShowsNamespaces(Details);

    public string AdvancedSummary => string.Format(StringConstants.DriveDetails_Advanced, DeviceDetailsFormatter.FormatNamespacesSummary(Details));

    public bool HasThinProvisioning => DeviceDetailsFormatter.HasThinProvisioning(Details);

    /// <summary>
    /// Each namespace's capacity and used size are converted from LBAs to bytes with that
    /// namespace's logical sector size; with no Details the whole chain is null and an empty list
    /// is returned.
    /// </summary>
    public IReadOnlyList<NamespaceView> Namespaces => Details?.NvmeNamespaces
        .Select(it => new NamespaceView(it.Id, DeviceDetailsFormatter.ToBytes(it.CapacityInLbas, it.LogicalSectorSize), DeviceDetailsFormatter.ToBytes(it.UsedInLbas, it.LogicalSectorSize), DeviceDetailsFormatter.FormatNamespaceFormat(it)))
        .ToList()
        ?? [];

    public bool HasSerial => DeviceInfo?.Serial.HasText() ?? false;

    /// <summary>
    /// Masked only when a serial exists and the user has not chosen to show it; SerialDecoy is what
    /// is displayed in its place.
    /// </summary>
    public bool IsSerialMasked => HasSerial && !IsSerialVisible;

    public string SerialDecoy => DeviceDetailsFormatter.MakeSerialDecoy(DeviceInfo?.Serial);

    public string SerialToggleTooltip => IsSerialVisible ? StringConstants.DriveDetails_HideSerial : StringConstants.DriveDetails_ShowSerial;

    public IReadOnlyList<SmartAttributeInfo> SmartAttributes => Details?.SmartAttributes ?? [];

    public bool HasSmartAttributes => DeviceDetailsFormatter.HasSmartAttributes(Details);

    public IReadOnlyList<NvmeSmartAttributeInfo> NvmeSmartAttributes => Details?.NvmeSmartAttributes ?? [];

    public bool HasNvmeSmartAttributes => DeviceDetailsFormatter.HasNvmeSmartAttributes(Details);

    public bool HasAnySmartAttributes => HasSmartAttributes || HasNvmeSmartAttributes;

    /// <summary>
    /// The SMART tables appear only when the section is expanded and the matching attribute set is
    /// present; SmartTitle switches to the NVMe health log title when NVMe attributes exist.
    /// </summary>
    public bool ShowsAtaSmartTable => IsSmartExpanded && HasSmartAttributes;

    public string SmartTitle => HasNvmeSmartAttributes ? StringConstants.Smart_HealthLogTitle : StringConstants.Smart_Title;

    public bool ShowsNvmeSmartTable => IsSmartExpanded && HasNvmeSmartAttributes;

    public IReadOnlyList<CapacityLimitTagView> CapacityLimitTags => DeviceDetailsFormatter.GetCapacityLimitTags(Details);

    public bool HasCapacityLimitTags => DeviceDetailsFormatter.HasCapacityLimitTags(Details);

    /// <summary>
    /// Offered only for the live, current view of an ATA drive that reports it is waiting for
    /// spin-up, that has not already been spun up here, and that sits on a known non-PCIe link
    /// without USB bridge details.
    /// </summary>
    public bool ShowsSpinUp => !AreDetailsStale && !IsViewingSnapshot && !IsSpunUp && Details?.Ata?.IsAwaitingSpinUp == true
                               && Details.Link != null && Details.Link.Kind != LinkKind.Pcie && Details.Usb == null;

    public string? SpinUpText => IsSpinningUp ? StringConstants.DriveDetails_SpinningUp : StringConstants.DriveDetails_SpinUp;

    /// <summary>
    /// Before acting, refreshes the firmware-erase state and refuses while an erase runs. The
    /// device generation is captured before the await; if the user switched drives meanwhile, the
    /// result is ignored, though finally still clears IsSpinningUp. On success it marks the drive
    /// spun up, which hides the button, and reloads details; a false result or an exception marks
    /// the spin-up as failed.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSpinUp))]
    private async Task SpinUp()
    {
        FollowFirmwareEraseOfAnotherProcess();
        if (IsFirmwareEraseRunning) return;

        var generation = __DeviceGeneration;
        IsSpinningUp = true;
        IsSpinUpFailed = false;
        __TelemetryService.FireEvent(DriveTelemetry.Create("Drive_Spin_Up", DeviceInfo));

        try
        {
            var spunUp = await __DrivePowerService.SpinUp(DeviceInfo);
            if (generation != __DeviceGeneration) return;

            IsSpinUpFailed = !spunUp;
            IsSpunUp = spunUp;
            if (spunUp) await LoadDetails();
        }
        catch (Exception ex)
        {
            __Logger.LogWarning($"Can't spin the drive up. Error => {ex}");
            IsSpinUpFailed = true;
        }
        finally
        {
            IsSpinningUp = false;
        }
    }

    /// <summary>
    /// The command's CanExecute reads IsSpinningUp, so it reports false while a spin-up is running.
    /// </summary>
    private bool CanSpinUp() => !IsSpinningUp;

    /// <summary>
    /// Shows the online label while the online state is still loading, so the toggle doesn't flash
    /// offline first.
    /// </summary>
    public string? OnlineButtonText => IsDeviceOnline || IsDeviceOnlineLoading ? StringConstants.DriveDetails_Online : StringConstants.DriveDetails_Offline;

    public bool ShowsOnlineState => !IsDeviceOnlineLoading;

    public bool ShowsToggleDiskState => !IsRemovableMedia && !IsEmulatorDevice;

    /// <summary>
    /// An emulator device is recognised purely by its serial being "emu"; it never gets an
    /// online/offline toggle.
    /// </summary>
    public bool IsEmulatorDevice => DeviceInfo?.Serial == "emu";

    /// <summary>
    /// The toggle needs a known drive that is not the boot drive, not the emulator, not loading its
    /// state, not being written by a task, and readable.
    /// </summary>
    public bool IsToggleDiskStateEnabled => DeviceInfo != null
                                            && !DeviceInfo.IsBoot
                                            && !IsEmulatorDevice
                                            && !IsDeviceOnlineLoading
                                            && !IsDeviceBeingWritten
                                            && UnreadableReasonOfDevice == UnreadableReason.None;

    /// <summary>
    /// Reasons are checked in priority order: boot drive, ATA lock, sanitize, a running task; no
    /// tooltip while loading or for the emulator, and otherwise the action the toggle would
    /// perform.
    /// </summary>
    public string? ToggleDiskStateTooltip => DeviceInfo?.IsBoot == true
        ? StringConstants.DriveDetails_ToggleDiskState_DisabledForBoot
        : UnreadableReasonOfDevice switch
        {
            UnreadableReason.AtaLocked => StringConstants.DriveDetails_ToggleDiskState_DisabledForLocked,
            UnreadableReason.Sanitizing => StringConstants.DriveDetails_ToggleDiskState_DisabledForSanitize,
            _ => IsDeviceBeingWritten
                ? StringConstants.DriveDetails_ToggleDiskState_DisabledForTask
                : IsDeviceOnlineLoading || IsEmulatorDevice
                    ? null
                    : IsDeviceOnline
                        ? StringConstants.DriveDetails_TakeOfflineTooltip
                        : StringConstants.DriveDetails_BringOnlineTooltip
        };

    /// <summary>
    /// Throws ArgumentException for any other navigation model type. Each handler is removed before
    /// it is added, so navigating to the page repeatedly keeps one subscription per event instead
    /// of stacking them.
    /// </summary>
    public override void OnNavigated(object? navigationModel = null)
    {
        base.OnNavigated(navigationModel);
        var model = navigationModel as DrivePageNavigationModel ?? throw new ArgumentException("Navigation model is not DrivePageNavigationModel");
        __DeviceObserverService.DevicesChanged -= OnDevicesListChanged;
        __DeviceObserverService.DevicesChanged += OnDevicesListChanged;
        __DeviceObserverService.LockStatesChanged -= OnLockStatesChanged;
        __DeviceObserverService.LockStatesChanged += OnLockStatesChanged;
        __UnreadableDrives.Changed -= OnUnreadableDrivesChanged;
        __UnreadableDrives.Changed += OnUnreadableDrivesChanged;
        __RunningProcessesService.ProcessesUpdated -= OnRunningProcessesUpdated;
        __RunningProcessesService.ProcessesUpdated += OnRunningProcessesUpdated;
        History.SnapshotOpened -= OnSnapshotOpened;
        History.SnapshotOpened += OnSnapshotOpened;
        History.PropertyChanged -= OnHistoryPropertyChanged;
        History.PropertyChanged += OnHistoryPropertyChanged;
        History.LiveDetails = GetLiveDetails;
        ShowDevice(model.ExtendedDeviceInfo);
    }

    /// <summary>
    /// Incrementing __DeviceGeneration first invalidates pending async results for the previous
    /// drive. The emulator starts online with no loading state, while real drives start as loading
    /// and offline. History is reset with null when history is not shown. UpdateDevicePosition runs
    /// before LoadPageData, so DeviceInfo is replaced by the list's current instance before the
    /// data load starts.
    /// </summary>
    private void ShowDevice(ExtendedDeviceInfo extendedDeviceInfo)
    {
        __DeviceGeneration++;
        __ExtendedDeviceInfo = extendedDeviceInfo;
        __DeviceId = __ExtendedDeviceInfo.MainInfo.ToDeviceId();
        __IsReadingFreedDrive = false;
        __IsFirmwareEraseRunningInAnotherProcess = __FirmwareErasingDrives.IsBeingErasedByAnotherProcess(__ExtendedDeviceInfo.MainInfo.SystemId);
        DeviceInfo = __ExtendedDeviceInfo.MainInfo;
        DeviceRangeInfo = DeviceRangeInfo.FromDeviceInfo(DeviceInfo);
        IsDeviceOnlineLoading = !IsEmulatorDevice;
        IsDeviceOnline = IsEmulatorDevice;
        OnPropertyChanged(nameof(BusType));
        IsEraseExpanded = ReadEraseExpandedSetting();
        IsSmartExpanded = ReadSmartExpandedSetting();
        IsSelfTestsExpanded = ReadSelfTestsExpandedSetting();
        IsUsbDetailsExpanded = ReadUsbDetailsExpandedSetting();
        IsFarmCheckExpanded = ReadFarmCheckExpandedSetting();
        IsSerialVisible = ReadSerialVisibleSetting();
        BackupCount = __ExtendedDeviceInfo.BackupCount;
        RestoreCount = __ExtendedDeviceInfo.RestoreCount;
        EraseCount = __ExtendedDeviceInfo.EraseCount;
        CloneCount = __ExtendedDeviceInfo.CloneCount;
        LoadNote();

        ViewedSnapshot = null;
        IsPreviewingLastSnapshot = false;
        IsSpinUpFailed = false;
        IsSpunUp = false;
        History.IsDriveBusy = IsFirmwareEraseRunning;
        History.Reset(ShowsHistory ? DeviceInfo : null);
        __TelemetryService.FireEvent(DriveTelemetry.Create("Drive_Open", DeviceInfo));
        UpdateDevicePosition();
        LoadPageData();
    }

    /// <summary>
    /// A non-negative position means the drive was found in the latest device list.
    /// </summary>
    private bool IsDeviceConnected => __DevicePosition >= 0;

    /// <summary>
    /// If the current drive is listed, at least two devices are needed (one device gives 1 &gt; 1,
    /// false); if it has gone, any remaining device is a target (1 &gt; 0, true).
    /// </summary>
    public bool CanSwitchDevice => __DeviceCount > (__DevicePosition >= 0 ? 1 : 0);

    public bool ShowsDeviceSwitcher => CanSwitchDevice && !IsViewingSnapshot;

    public string? PreviousDeviceTooltip => FormatSwitchTooltip(StringConstants.DriveDetails_PreviousDrive, -1);

    public string? NextDeviceTooltip => FormatSwitchTooltip(StringConstants.DriveDetails_NextDrive, +1);

    public event EventHandler? DeviceSwitched;

    [RelayCommand]
    private void PreviousDevice() => SwitchDevice(-1);

    [RelayCommand]
    private void NextDevice() => SwitchDevice(+1);

    /// <summary>
    /// Uses a fresh device list on each call; nothing happens when there is no neighbour, and
    /// DeviceSwitched is raised only after the new drive is shown.
    /// </summary>
    private void SwitchDevice(int step)
    {
        var neighbour = GetNeighbour(__DeviceObserverService.GetDevices(), step);
        if (neighbour == null) return;

        ReloadDevice(neighbour);
        DeviceSwitched?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Loading is cancelled and both detail fields are cleared before ShowDevice, so results for
    /// the old drive cannot reach the new one. The stored data source supplies the task counts;
    /// without one, empty stats are used.
    /// </summary>
    private void ReloadDevice(DeviceInfo device)
    {
        CancelDetailsLoading();
        Details = null;
        __CurrentDetails = null;
        var deviceEntity = __ProcessesRepository.FindDataSource(device.ToDeviceId());
        ShowDevice(deviceEntity == null ? device.EmptyExtendedStats() : device.ExtendWithDeviceEntity(deviceEntity));
    }

    /// <summary>
    /// Free means the shown details are not stale; this gates the Unlock command.
    /// </summary>
    private bool IsDriveFree() => !AreDetailsStale;

    [RelayCommand(CanExecute = nameof(IsDriveFree))]
    private async Task Unlock()
    {
        var lockedDevice = DeviceInfo!;
        __Logger.LogInformation("ATA UNLOCK: requested for {Model}", lockedDevice.Model);
        try
        {
            if (!await __AtaUnlockDialog.Show(lockedDevice)) return;
            if (lockedDevice != DeviceInfo) return;

            var unlockedDevice = __DeviceObserverService.GetDevices().FirstOrDefault(it => it.IsSameDrive(lockedDevice.Model, lockedDevice.Serial));
            ReloadDevice(unlockedDevice ?? lockedDevice);
        }
        catch (Exception ex)
        {
            __Logger.LogError(ex, "ATA UNLOCK: error on {Model}", lockedDevice.Model);
        }
    }

    /// <summary>
    /// With the drive listed, the step wraps around: with 3 devices at position 0 and step -1, (0 -
    /// 1 + 3) % 3 = 2, the last device. With the drive gone, the slot it left is used: next takes
    /// the device now in that slot and previous takes the one before it.
    /// </summary>
    private DeviceInfo? GetNeighbour(IReadOnlyList<DeviceInfo> devices, int step)
    {
        var position = IndexOf(devices, DeviceInfo!);
        if (position >= 0)
            return devices.Count < 2 ? null : devices[(position + step + devices.Count) % devices.Count];

        if (devices.Count == 0) return null;

        // The double modulo keeps the index non-negative, since C# % keeps the sign: a gone slot
        // of -1 is clamped to 0, and step -1 gives -1, so with 3 devices ((-1 % 3) + 3) % 3 = 2. A
        // gone slot of 2 with 2 devices left and step +1 gives (2 % 2 + 2) % 2 = 0.
        var nearPosition = Math.Max(__GoneDevicePosition, 0) + (step > 0 ? 0 : -1);
        return devices[(nearPosition % devices.Count + devices.Count) % devices.Count];
    }

    private string? FormatSwitchTooltip(string format, int step)
    {
        var neighbour = GetNeighbour(__DeviceObserverService.GetDevices(), step);
        // Null when there is no neighbour, which leaves the switch button without a tooltip.
        return neighbour == null ? null : string.Format(format, neighbour.GetDeviceName());
    }

    /// <summary>
    /// Matches with the same-drive comparer rather than by reference, so a refreshed DeviceInfo of
    /// the same drive is found; a null device gives -1.
    /// </summary>
    private static int IndexOf(IReadOnlyList<DeviceInfo> devices, DeviceInfo device)
    {
        for (var it = 0; it < devices.Count; it++)
            if (device != null && __SameDriveComparer.Equals(devices[it], device)) return it;

        return -1;
    }

    /// <summary>
    /// When the drive is found, the list's instance replaces DeviceInfo, and the range info is
    /// rebuilt only if the partition layout differs. The position text gets a 1-based index, so the
    /// second of 5 devices passes 2 and 5.
    /// </summary>
    private void UpdateDevicePosition()
    {
        var devices = __DeviceObserverService.GetDevices();
        var position = IndexOf(devices, DeviceInfo!);
        if (position >= 0)
        {
            var layoutChanged = !__SamePartitionsComparer.Equals(DeviceInfo!, devices[position]);
            DeviceInfo = devices[position];
            if (layoutChanged) DeviceRangeInfo = DeviceRangeInfo.FromDeviceInfo(DeviceInfo);
            DevicePositionText = string.Format(StringConstants.DriveDetails_DevicePosition, position + 1, devices.Count);
            __GoneDevicePosition = -1;
        }
        else if (__DevicePosition >= 0)
        {
            __GoneDevicePosition = __DevicePosition;
        }

        __DeviceCount = devices.Count;
        __DevicePosition = position;
        OnPropertyChanged(nameof(CanSwitchDevice));
        OnPropertyChanged(nameof(ShowsDeviceSwitcher));
        OnPropertyChanged(nameof(PreviousDeviceTooltip));
        OnPropertyChanged(nameof(NextDeviceTooltip));
    }

    private void OnDevicesListChanged(IReadOnlyList<DeviceInfo> devices)
    {
        // The work is posted to the UI thread before it touches bound properties.
        PostInUIThread(() =>
        {
            UpdateDevicePosition();
            FollowFirmwareEraseOfAnotherProcess();
        });
    }

    private void OnLockStatesChanged(IReadOnlyList<DeviceInfo> devices)
    {
        PostInUIThread(() => FollowFirmwareEraseOfAnotherProcess());
    }

    /// <summary>
    /// Returns whether the busy state flipped, as reported by FollowDriveBusyState.
    /// </summary>
    private bool FollowFirmwareEraseOfAnotherProcess()
    {
        __IsFirmwareEraseRunningInAnotherProcess = __FirmwareErasingDrives.IsBeingErasedByAnotherProcess(DeviceInfo?.SystemId);
        NotifyTaskOnDriveChanged();
        return FollowDriveBusyState();
    }

    private void OnUnreadableDrivesChanged(object? sender, string? devicePath)
    {
        PostInUIThread(() =>
        {
            // Only events for the shown drive's path are handled, compared case-insensitively.
            if (!string.Equals(devicePath, DeviceInfo?.DevicePath, StringComparison.OrdinalIgnoreCase)) return;

            NotifyTaskOnDriveChanged();
            FollowDriveBusyState();
        });
    }

    private void NotifyTaskOnDriveChanged()
    {
        OnPropertyChanged(nameof(ArePartitionsUnreadable));
        OnPropertyChanged(nameof(PartitionsUnreadableText));
        OnPropertyChanged(nameof(IsToggleDiskStateEnabled));
        OnPropertyChanged(nameof(ToggleDiskStateTooltip));
    }

    /// <summary>
    /// Notifications are always raised, but the page data reloads only when the busy state flips.
    /// For example, when an erase ends, History.IsDriveBusy goes from true to false, so
    /// __IsReadingFreedDrive is set (unless a snapshot is shown) and LoadPageData runs.
    /// </summary>
    private bool FollowDriveBusyState()
    {
        var isBusy = IsFirmwareEraseRunning;
        var changed = History.IsDriveBusy != isBusy;
        History.IsDriveBusy = isBusy;
        if (changed)
            __IsReadingFreedDrive = !isBusy && !IsViewingSnapshot;

        NotifyBusyStateChanged();
        if (changed) LoadPageData();
        return changed;
    }

    /// <summary>
    /// Clears the flag at most once; repeated calls after that do nothing.
    /// </summary>
    private void FinishReadingFreedDrive()
    {
        if (!__IsReadingFreedDrive) return;

        __IsReadingFreedDrive = false;
        NotifyBusyStateChanged();
    }

    private void NotifyBusyStateChanged()
    {
        OnPropertyChanged(nameof(IsFirmwareEraseRunning));
        OnPropertyChanged(nameof(AreDetailsStale));
        OnPropertyChanged(nameof(IsReadingFreedDrive));
        OnPropertyChanged(nameof(ShowsBusyNote));
        OnPropertyChanged(nameof(ShowsErasedByCliNote));
        OnPropertyChanged(nameof(ShowsSpinUp));
        OnPropertyChanged(nameof(BusyNoteText));
        OnPropertyChanged(nameof(ShowsHealthSection));
        OnPropertyChanged(nameof(ShowsSmartSection));
        OnPropertyChanged(nameof(ShowsFarmSection));
        OnPropertyChanged(nameof(ShowsSelfTests));
        OnPropertyChanged(nameof(ShowsIdentifyData));
        OnPropertyChanged(nameof(CanShowIdentifyData));
        OnPropertyChanged(nameof(IdentifyDataTooltip));
        OnPropertyChanged(nameof(LinkConnection));
        OnPropertyChanged(nameof(UnlockTooltip));
        UnlockCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand]
    private void OpenProgress()
    {
        // If the process has gone, ShowsProgressLink is re-raised so the link can update instead
        // of navigating.
        var progress = ProcessToOpen;
        if (progress == null)
        {
            OnPropertyChanged(nameof(ShowsProgressLink));
            return;
        }

        // The using declaration disposes the view model once NavigateToProcess returns.
        using var process = new ProgressProcessViewModel(progress, false);
        NavigateToProcess(process, false);
    }

    [RelayCommand]
    private void BackToCurrent()
    {
        // Returns to the cached live details kept in __CurrentDetails and clears the changed-since
        // count.
        if (ViewedSnapshot == null) return;

        ViewedSnapshot = null;
        ChangedSinceCount = null;
        Details = __CurrentDetails;
    }

    private void OnSnapshotOpened(object? sender, DriveSnapshotEntity snapshot)
    {
        ShowSnapshot(snapshot);
        SnapshotShown?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Older is step +1 and newer is step -1 in GetNeighbourSnapshot; each command is enabled only
    /// while that neighbour exists, and OnHistoryPropertyChanged re-checks this when the list
    /// changes.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanOpenOlderSnapshot))]
    private void OpenOlderSnapshot() => ShowSnapshot(GetNeighbourSnapshot(+1));

    [RelayCommand(CanExecute = nameof(CanOpenNewerSnapshot))]
    private void OpenNewerSnapshot() => ShowSnapshot(GetNeighbourSnapshot(-1));

    private bool CanOpenOlderSnapshot() => GetNeighbourSnapshot(+1) != null;
}
