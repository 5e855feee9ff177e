using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using CommunityToolkit.Mvvm.Input;
using SelmeZa.BL;
using SelmeZa.Common;
using SelmeZa.Common.Classes.Db;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Notes;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Interfaces.Snapshots;
using SelmeZa.Common.Logging.SourceGenerators;
using SelmeZa.Common.Utilities;
using SelmeZa.Domain;
using SelmeZa.UI.Controls.Selectors;
using SelmeZa.UI.Services;
using SelmeZa.UI.Views.Base;
using SelmeZa.UI.Views.DriveHistory;
using Humanizer;
using CommunityToolkit.Mvvm.ComponentModel;
using LiveChartsCore;
using SelmeZa.Domain.Notes;

namespace SelmeZa.UI.Views;

public partial class DrivePageViewModel : NavigationBase
{
    private readonly IDeviceDetailsService __DeviceDetailsService = ApplicationServiceLocator.GetService<IDeviceDetailsService>();
    private readonly IApplicationSettingsRepository __ApplicationSettingsRepository = ApplicationServiceLocator.GetService<IApplicationSettingsRepository>();
    private readonly IDeviceMountService __DeviceMountService = ApplicationServiceLocator.GetService<IDeviceMountService>();
    private readonly IRemovableMediaService __RemovableMediaService = ApplicationServiceLocator.GetService<IRemovableMediaService>();
    private readonly IDiskOnlineStateService __DiskOnlineStateService = ApplicationServiceLocator.GetService<IDiskOnlineStateService>();
    private readonly IDrivePowerService __DrivePowerService = ApplicationServiceLocator.GetService<IDrivePowerService>();
    private readonly IRunningProcessesService __RunningProcessesService = ApplicationServiceLocator.GetService<IRunningProcessesService>();
    private readonly IWinPEService __WinPEService = ApplicationServiceLocator.GetService<IWinPEService>();
    private readonly IDirectoriesService __DirectoriesService = ApplicationServiceLocator.GetService<IDirectoriesService>();
    private readonly IProcessesRepository __ProcessesRepository = ApplicationServiceLocator.GetService<IProcessesRepository>();
    private readonly ITelemetryService __TelemetryService = ApplicationServiceLocator.GetService<ITelemetryService>();
    private readonly IDriveSnapshotService __SnapshotService = ApplicationServiceLocator.GetService<IDriveSnapshotService>();
    private readonly IUnreadableDrives __UnreadableDrives = ApplicationServiceLocator.GetService<IUnreadableDrives>();
    private readonly IFirmwareErasingDrives __FirmwareErasingDrives = ApplicationServiceLocator.GetService<IFirmwareErasingDrives>();
    private readonly AtaUnlockDialog __AtaUnlockDialog = ApplicationServiceLocator.GetService<AtaUnlockDialog>();
    private int __DevicePosition = -1;
    private int __GoneDevicePosition = -1;
    public DriveHistoryViewModel History { get; } = new DriveHistoryViewModel();
    [ObservableProperty]
    private DeviceRangeInfo __DeviceRangeInfo = DeviceRangeInfo.FromDeviceInfo(null);
    [ObservableProperty]
    private string __DevicePositionText = string.Empty;
    private readonly IDriveNoteService __NoteService = ApplicationServiceLocator.GetService<IDriveNoteService>();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAwaitingDetails))]
    private bool __IsDetailsLoading;

    [ObservableProperty]
    private bool __IsAdvancedExpanded;

    [ObservableProperty]
    private bool __IsEraseExpanded;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowsAtaSmartTable))]
    [NotifyPropertyChangedFor(nameof(ShowsNvmeSmartTable))]
    private bool __IsSmartExpanded;

    [ObservableProperty]
    private bool __IsSelfTestsExpanded;

    [ObservableProperty]
    private bool __IsUsbDetailsExpanded;

    [ObservableProperty]
    private bool __IsFarmCheckExpanded;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSerialMasked))]
    [NotifyPropertyChangedFor(nameof(SerialToggleTooltip))]
    [NotifyPropertyChangedFor(nameof(FarmComparisonRows))]
    private bool __IsSerialVisible;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowsSpinUp))]
    private bool __IsSpunUp;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SpinUpText))]
    [NotifyCanExecuteChangedFor(nameof(SpinUpCommand))]
    private bool __IsSpinningUp;

    [ObservableProperty]
    private bool __IsSpinUpFailed;

    [RelayCommand(CanExecute = nameof(CanSpinUp))]
    private async Task SpinUp()
    {
        var device = DeviceRangeInfo.DeviceInfo;

        // A drive that already has a parallel CLI run recorded against its disk number is skipped,
        // so spin-up never overlaps that work.
        if (locker.GetParallelCliExitCodes().ContainsKey(device.DiskNumber))
        {
            return;
        }

        // Guards re-entry while a spin-up is running, in addition to the CanSpinUp gate.
        if (IsSpinningUp)
        {
            return;
        }

        // Resets the result flags before the call, so the view never shows a stale success or
        // failure from an earlier attempt.
        IsSpunUp = false;
        IsSpinningUp = true;
        IsSpinUpFailed = false;
        SpinUpCommand.NotifyCanExecuteChanged();

        try
        {
            bool spunUp = await __DrivePowerService.SpinUpAsync(device, locker);

            IsSpunUp = spunUp;
            IsSpinUpFailed = !spunUp;
            // Support status and tool copying are refreshed whether or not the drive spun up, so a
            // failed attempt still updates what the page offers.
            UpdatePassportEntryCanGangImagingFlag();
            await RefreshSupportStatus();
            await CopyToolsCommand.ExecuteAsync(null);

            if (spunUp)
            {
                // Details are reloaded only after a successful spin-up, waiting for the drive to
                // report ready first.
                await WaitForReadyAndRefreshDetailsAsync();
            }
        }
        finally
        {
            // Runs even if the spin-up throws, so the command is never left disabled.
            IsSpinningUp = false;
            SpinUpCommand.NotifyCanExecuteChanged();
        }
    }

    [RelayCommand]
    private void PreviousDevice()
    {
        // Stops at the first device; a position of -1 means no device has been placed yet, and it
        // is left alone.
        if (__DevicePosition <= 0)
            return;

        __DevicePosition--;
        // Clamped above, so the position is always a valid index into the device list when it is
        // rebuilt here.
        DeviceRangeInfo = DeviceRangeInfo.CreateFromList(locker.GetDevices(), __DevicePosition);
    }

    [RelayCommand]
    private void NextDevice()
    {
        // Stops at the last device; with an empty list the bound is -1, so the position never
        // moves forward.
        if (__DevicePosition >= (locker.GetDevices().Count - 1))
            return;

        __DevicePosition++;
        DeviceRangeInfo = DeviceRangeInfo.CreateFromList(locker.GetDevices(), __DevicePosition);
    }

    [RelayCommand(CanExecute = nameof(IsDriveFree))]
    private async Task Unlock()
    {
        IApplicationSettingsEntry appSettings = __ApplicationSettingsRepository.ApplicationSettingsEntry;

        DeviceInfo? device = DeviceRangeInfo.DeviceInfo;
        Debug.Assert(device is not null);

        bool isConsumerHdd = DeviceInfoUtilities.Instance.IsConsumerHdd(device);
        string dialogTitle = isConsumerHdd ? "AMS_GNR_Warning" : "AMS_GNR_Confirmation";
        string message = isConsumerHdd ? "DIA_MSG_UnlockConsumerHdd_D1" : "MSG_ARE_YOU_SURE_WISH_UNLOCK_HDD1";

        // The warning is shown once; confirming it clears WarnUnlocking, and the change is
        // persisted by SaveChangesAsync below.
        if (appSettings.WarnUnlocking)
        {
            if (!await UiServices.PromptToContinueAsync(message, dialogTitle, "FLB_STR_DontShow"))
                return;

            appSettings.WarnUnlocking = false;
            __ApplicationSettingsRepository.ApplicationSettingsEntry = appSettings;
        }

        IDisplayProgress progressForm = await UiServices.OpenProgressAsync();
        TimeSpan ataOperationTimeout = __ApplicationSettingsRepository.ApplicationSettingsEntry.AtaOperationTimeout;
        bool showIosSerial = __ApplicationSettingsRepository.ApplicationSettingsEntry.ShowIosSerial;

        // The unlock task starts here, before the progress check, so the locked device is still
        // released if the user closes the progress window.
        List<(DeviceInfo Device, Task<bool> Task)> unlockTasks =
        [
            (device, device.UnlockAsync(showIosSerial, ataOperationTimeout, progressForm.ProgressCallback))
        ];

        // If the progress window was closed, the devices are released and the rest of the flow
        // (password prompt, save, refresh) is skipped.
        if (!await UiServices.EnsureProgressStillOpenAsync(progressForm))
        {
            await locker.ReleaseLockedDevices(unlockTasks);
            return;
        }

        if (await unlockTasks[0].Task)
        {
            // Only Samsung boxes in PASSWORD support mode take part in the password prompt logic
            // below.
            bool shouldPassword = device.BoxType == DriveBox.SAMSUNG && device.DriveSupport == DriveSupport.PASSWORD;

            switch (shouldPassword)
            {
                // PasswordCountToDetectedDrive flips between even and odd. With no default
                // password the prompt appears on an even count and sets the count to 1. With a
                // default password it appears on an odd count and sets it to 0. In all other cases
                // the count only goes up.
                case true when string.IsNullOrEmpty(device.metaData.defaultPassword) && UiServices.ApplicationSettings.PasswordCountToDetectedDrive % 2 == 0:
                    UiServices.ApplicationSettings.PasswordCountToDetectedDrive = 1;
                    ChangePassword();
                    break;

                case true when !string.IsNullOrEmpty(device.metaData.defaultPassword) && UiServices.ApplicationSettings.PasswordCountToDetectedDrive % 2 == 1:
                    UiServices.ApplicationSettings.PasswordCountToDetectedDrive = 0;
                    ChangePassword();
                    break;

                case true:
                    UiServices.ApplicationSettings.PasswordCountToDetectedDrive++;
                    break;
            }
        }
        else if (UnlockWith.ContainsKey(device.DriveSupport))
        {
            Log.Unlock.Warning($"Failed to unlock {device}");
            await MountAndUnlockAsync(device);
        }

        // Settings are saved before the device is set up again, so the dismissed warning and the
        // password counter persist even if setup fails.
        await __ApplicationSettingsRepository.SaveChangesAsync();
        await progressForm.CloseProgressFormAsync();
        await locker.ReleaseLockedDevices(unlockTasks);
        await SetupDevice(device);
    }

    [RelayCommand]
    private void OpenProgress()
    {
        _ = UiServices.OpenProgressAsync();
    }

    [RelayCommand]
    private void BackToCurrent()
    {
        OpenCurrentSnapshot();
    }


    [RelayCommand(CanExecute = nameof(CanOpenOlderSnapshot))]
    private void OpenOlderSnapshot()
    {
        var entries = GetEntries();
        var selectedEntry = GetSelectedEntry();

        if (selectedEntry is null)
        {
            return;
        }

        // Steps to the closest entry with a smaller Id. MaxBy yields null when none exists, and
        // the CanExecute gate is meant to prevent that case.
        ShowEntry(entries.Where(entry => entry.Id < selectedEntry.Id).MaxBy(entry => entry.Id));
    }

    [RelayCommand(CanExecute = nameof(CanOpenNewerSnapshot))]
    private void OpenNewerSnapshot()
    {
        var entries = GetEntries();
        var selectedEntry = GetSelectedEntry();

        if (selectedEntry is null)
        {
            return;
        }

        // Steps to the closest entry with a larger Id, the mirror of OpenOlderSnapshot.
        ShowEntry(entries.Where(entry => entry.Id > selectedEntry.Id).MinBy(entry => entry.Id));
    }

    [RelayCommand]
    private async Task RefreshDetails()
    {
        DeviceInfo device = DeviceRangeInfo.DeviceInfo;

        // Details are refreshed only for farm-rooted devices. Unreadable drives and drives being
        // firmware-erased are skipped so they are not queried during those states.
        if (device.Root is not DeviceFarmRoot root || IsCurrentDeviceUnreadable() || __FirmwareErasingDrives.IsDiskNumberErasing(device.DiskNumber))
        {
            return;
        }

        await RefreshDetailsAsync(device);
    }

    [RelayCommand]
    private void ToggleAdvanced() => IsAdvancedExpanded = !IsAdvancedExpanded;

    [RelayCommand]
    private void ToggleErase() => IsEraseExpanded = !IsEraseExpanded;


    [RelayCommand]
    private void ToggleSelfTests() => IsSelfTestsExpanded = !IsSelfTestsExpanded;

    [RelayCommand]
    private void ToggleFarmCheck() => IsFarmCheckExpanded = !IsFarmCheckExpanded;

    [RelayCommand]
    private void ToggleUsbDetails() => IsUsbDetailsExpanded = !IsUsbDetailsExpanded;

    [RelayCommand]
    private void ToggleSmart() => IsSmartExpanded = !IsSmartExpanded;

    [RelayCommand]
    private void ToggleSerialVisibility()
    {
        IsSerialVisible = !IsSerialVisible;
    }

    [RelayCommand]
    private async Task CopyAllSmartAttributes()
    {
        // The clipboard report contains only the attributes that pass IsVisibleSmartAttribute,
        // matching what the table shows.
        IReadOnlyList<SmartViewModel> attributes = DeviceRangeInfo.DeviceInfo.Smart
            .Where(IsVisibleSmartAttribute)
            .ToList();

        await UiServices.SetClipboardAsync(SmartReportFormatter.FormatClipboardReport(DeviceRangeInfo.DeviceInfo, attributes));
    }

    [RelayCommand]
    private async Task OpenHealthStatusHelp()
    {
        await Launcher.LaunchUriAsync(new Uri("https://project.example/HealthStatus.md"));
    }

    [RelayCommand]
    private void OpenWebsite()
    {
        string metadataUrl = DeviceRangeInfo.DeviceInfo?.drive?.DriveMetaData?.url ?? string.Empty;
        // Falls back to the project site when the drive metadata has no absolute URL, including
        // null or empty.
        string url = Uri.TryCreate(metadataUrl, UriKind.Absolute, out _) ? metadataUrl : "https://project.example";

        Launcher.LaunchUriAsync(new Uri(url));
    }

    [RelayCommand]
    private async Task OpenScreenshotMode()
    {
        await UiServices.NavigateToAsync(new DeviceScreenshotViewModel(DeviceRangeInfo.DeviceInfo), this);
    }

    [RelayCommand]
    private async Task ShowIdentifyData()
    {
        await UiServices.ShowDiskOnlineCleanlyDialogAsync(DeviceRangeInfo.DeviceInfo, "showIdentifyData");
    }

    [RelayCommand]
    private async Task ToggleDiskState()
    {
        DeviceInfo device = DeviceRangeInfo.DeviceInfo;
        bool changed = await __DiskOnlineStateService.ToggleDiskStateAsync(device.DiskNumber);

        // device.IsOnline is read as it was before the toggle, so a change on an online disk
        // reports it as set offline.
        string message = changed
            ? (device.IsOnline ? "AMS_LBL_DISK_STATE_SET_OFFLINE" : "AMS_LBL_DISK_STATE_SET_ONLINE")
            : (device.IsOnline ? "notsetOffline" : "notsetOnline");

        ShowMessage(message);
    }

    [ObservableProperty]
    private string __NoteText = string.Empty;

    partial void OnNoteTextChanged(string value)
    {
        // Text assigned while a note is loading is not written back as an edit.
        if (__IsLoadingNote)
            return;

        // Each keystroke cancels the pending save and starts a new delay, so only the last edit in
        // a burst is saved.
        __NoteSaveDelay?.Cancel();
        __NoteSaveDelay = new CancellationTokenSource();

        SaveNoteLater(__NoteSaveDelay.Token);
    }
}
