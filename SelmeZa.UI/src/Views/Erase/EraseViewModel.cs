/*
 * Drives the erase screen, where the user picks a target drive, an erase mode with its overwrite
 * plan, and erase options, and then starts the erase. Events from the target selection, the mode
 * selection and the overwrite plan refresh which modes are available. They also save the latest
 * choices to the recent-settings repository and re-check whether the Erase and Options commands
 * can run. OnNavigated restores the saved choices each time the view is shown. Erase runs a chain
 * of checks: validate the mode, check the drive, wait out a frozen drive, unmount it, and then go
 * to the progress view.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using SelmeZa.BL.Erase;
using SelmeZa.BL.Erase.SecureErase;
using SelmeZa.Infrastructure.Services.LiteDB;
using SelmeZa.UI.Controls.Modal.ViewModels;
using SelmeZa.UI.Services;
using SelmeZa.UI.Views.Base;
using SelmeZa.UI.Views.BaseViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.Common;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Devices.Erase;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB.ProcessSettings;
using SelmeZa.Domain.Entities.UserInteraction;
using SelmeZa.Domain.Enums;
using SelmeZa.UI.ApplicationNavigation;
using SelmeZa.UI.Controls;
using SelmeZa.UI.Controls.DeviceBox;
using SelmeZa.UI.Controls.Modal;
using SelmeZa.UI.Controls.Modal.BasePopups;
using SelmeZa.UI.Controls.OverwritePasses;
using SelmeZa.UI.Controls.Selectors;
using SelmeZa.UI.Interfaces;
using SelmeZa.UI.Models;

namespace SelmeZa.UI.Views.Erase;

public partial class EraseViewModel : ViewModelBase, IViewModelWithSaveRange
{
    private readonly MainWindowsViewModel __MainWindowsViewModel;

    private readonly UnMountableService __UnMountableService;

    private readonly EraseSettingsFactory __EraseSettingsFactory;

    /// <summary>
    /// Overwrite plan object that is also handed to Modes in the constructor, so both view models
    /// read and change the same plan.
    /// </summary>
    private readonly OverwritePassesViewModel __EraseMode = new();

    private readonly ProcessViewModelHelper __ProcessViewModelHelper = new();

    /// <summary>
    /// Null until InitializeOptions first runs. After that it holds the options shown in the
    /// Options dialog and passed to the erase settings.
    /// </summary>
    private EraseOptionViewModel __EraseOptions;

    protected readonly ProcessesRecentSettingsRepository __RecentSettingsRepository;

    private readonly IEraseModeAvailabilityService __AvailabilityService;
    private readonly FrozenDriveCheck __FrozenDriveCheck;

    /// <summary>
    /// The plan (mode / overwrite passes / device type) of the Erase selection.
    /// </summary>
    public OverwritePassesViewModel EraseMode => __EraseMode;

    /// <summary>
    /// Mode list built over __EraseMode. Its Changed, SanitizePatternSaved and SelectedModeSaved
    /// events are handled here.
    /// </summary>
    public EraseModeSelectionViewModel Modes { get; }

    /// <summary>
    /// Remembers whether availability was last shown for a real device, so that ShowNeutral runs
    /// only on the change from a device to no device.
    /// </summary>
    private bool __IsDeviceDisplayed;

    /// <summary>
    /// Backs the generated TargetSelection property used throughout this class.
    /// </summary>
    [ObservableProperty]
    private Controls.SourceTargetSelectionViewModel __TargetSelection;

    public bool HasTarget => TargetSelection?.Target != null;

    /// <summary>
    /// Backs the generated SaveRange property, and each change also raises a change notification
    /// for ShowsSavedRange.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowsSavedRange))]
    private bool __SaveRange;

    /// <summary>
    /// True only when the saved-range option is on and the selected mode applies a range. Mode
    /// changes re-raise it from OnModesChanged.
    /// </summary>
    public bool ShowsSavedRange => SaveRange && Modes.AppliesRange;

    /// <summary>
    /// Mantiene la información sobre el proceso
    /// </summary>
    public EraseViewModel(
        UnMountableService unmountService,
        MainWindowsViewModel mainWindowsViewModel,
        DatabaseContext dbContext,
        Controls.SourceTargetSelectionViewModel sourceTargetSelectionViewModel,
        EraseSettingsFactory eraseSettingsFactory,
        IEraseModeAvailabilityService availabilityService,
        FrozenDriveCheck frozenDriveCheck,
        IWinPEService winPeService)
    {
        __AvailabilityService = availabilityService;
        __FrozenDriveCheck = frozenDriveCheck;
        __MainWindowsViewModel = mainWindowsViewModel;
        __UnMountableService = unmountService;
        __RecentSettingsRepository = dbContext.RecentSettings;
        __EraseSettingsFactory = eraseSettingsFactory;

        // The field is assigned directly so the generated setter and its notification are skipped
        // during construction. Hiding the source leaves a target-only picker.
        __TargetSelection = sourceTargetSelectionViewModel;
        TargetSelection.ShowSource = false;
        TargetSelection.ShouldReselectReturningDrive = true;
        TargetSelection.TargetChanged += TargetDeviceChanged;
        TargetSelection.NoTargetsExplanation = Str.Get("No_Targets_Erase_explanation");

        __EraseMode.PlanChanged += OnErasePlanChanged;

        // The WinPE flag is read once here and stays fixed for this instance.
        Modes = new EraseModeSelectionViewModel(__EraseMode, winPeService.IsRunningInWinPE());
        Modes.Changed += OnModesChanged;
        Modes.SanitizePatternSaved += OnSanitizePatternSaved;
        Modes.SelectedModeSaved += OnSelectedModeSaved;
    }

    public override void OnNavigated(object navigationModel = null)
    {
        base.OnNavigated(navigationModel);

        // Targets are loaded before the saved mode is restored, so the TargetDeviceChanged call
        // below can apply availability for the current drive.
        TargetSelection.Load();

        var eraseProcessSettings = __RecentSettingsRepository.Get().EraseProcessSettings;
        // Resets to the default mode first, so a missing or unusable saved mode still leaves a
        // defined selection.
        Modes.SelectDefault();
        Modes.RestoreMode(eraseProcessSettings.LastMode);
        // Called with no boxes, so it refreshes availability and commands but does not rebuild the
        // options.
        TargetDeviceChanged();
        SaveRange = eraseProcessSettings.SaveRange;
        __EraseMode.Load(RecentEraseSettingsNormalizer.ToSelection(eraseProcessSettings));
        Modes.LoadSanitizePatterns(eraseProcessSettings.SanitizePatternNvme, eraseProcessSettings.SanitizePatternSata);
        // Re-checked last, after the plan, patterns and range have all been restored.
        UpdateCanExecute();
    }

    private void OnModesChanged(object sender, EventArgs e)
    {
        OnPropertyChanged(nameof(ShowsSavedRange));
        UpdateCanExecute();
    }

    private void OnSelectedModeSaved(Domain.Enums.EraseMode mode)
    {
        __RecentSettingsRepository.Update(it =>
        {
            it.EraseProcessSettings.LastMode = mode;
        });
    }

    private void OnSanitizePatternSaved(DeviceType deviceType, string pattern)
    {
        // Patterns that fail the rules are dropped without saving. For example, "ABC" (odd length)
        // or an empty string is ignored, while "AB12" is stored.
        if (!SanitizePatternRules.IsValid(pattern)) return;

        __RecentSettingsRepository.Update(it =>
        {
            // Only NVMe goes to the NVMe field. Every other device type writes the SATA field.
            if (deviceType == DeviceType.Nvme)
                it.EraseProcessSettings.SanitizePatternNvme = pattern;
            else
                it.EraseProcessSettings.SanitizePatternSata = pattern;
        });
    }

    private void OnErasePlanChanged(object sender, EventArgs e)
    {
        PersistEraseMode();
        UpdateCanExecute();
    }

    private void PersistEraseMode()
    {
        // An incomplete plan is not written, so the repository keeps the last valid one.
        if (!__EraseMode.IsValid) return;

        __RecentSettingsRepository.Update(it =>
            RecentEraseSettingsNormalizer.Apply(it.EraseProcessSettings, __EraseMode.ToSelection()));
    }

    /// <summary>
    /// Both boxes default to null so the method can also be called directly from OnNavigated.
    /// </summary>
    private void TargetDeviceChanged(DeviceBox oldBox = null, DeviceBox newBox = null)
    {
        OnPropertyChanged(nameof(HasTarget));
        RefreshAvailability();
        UpdateCanExecute();

        if (newBox != null)
        {
            // A new drive forces the options to be rebuilt from the saved settings, sized to that
            // drive.
            InitializeOptions(DeviceRangeInfo.FromDeviceInfo(newBox.DeviceInfo), true);
        }
    }

    private void RefreshAvailability()
    {
        var device = TargetSelection?.Target?.DeviceInfo;
        if (device == null)
        {
            // ShowNeutral runs once per loss of the device. Invalidate runs on every call without
            // a device.
            if (__IsDeviceDisplayed)
            {
                __IsDeviceDisplayed = false;
                Modes.ShowNeutral();
            }
            Modes.Invalidate();
            return;
        }

        __IsDeviceDisplayed = true;
        var availability = __AvailabilityService.GetAvailability(device);
        // The USB flag lets Modes treat USB-attached drives differently from the others.
        Modes.ApplyAvailability(device.DeviceType, availability, device.BusType == StorageBusType.Usb);
    }

    /// <summary>
    /// EraseCommand and OptionsCommand are the commands generated from the Erase and Options
    /// methods. Their CanExecute results are cached, so every change to the target, mode or plan
    /// must notify them.
    /// </summary>
    private void UpdateCanExecute()
    {
        EraseCommand.NotifyCanExecuteChanged();
        OptionsCommand.NotifyCanExecuteChanged();
    }

    private bool CanErase() => HasTarget && Modes.IsModeReady;

    private bool CanOpenOptions() => HasTarget;

    [RelayCommand]
    private Task ShowStatusInfo(EraseModeOption option)
    {
        // Shows nothing for a null option or one that is not blocked.
        if (option == null || !option.IsBlocked)
            return Task.CompletedTask;

        // The caption depends only on RequiresDirectConnection. The WinPE-only template is used
        // only when the option is WinPE-only and does not need a direct connection.
        return ShowGuide(
            option.RequiresDirectConnection ? StringConstants.WinPeInfo_CaptionDirect : StringConstants.WinPeInfo_Caption,
            option is { IsWinPeOnly: true, RequiresDirectConnection: false } ? "WinPeOnlyInfoPopupTemplate" : "WinPeInfoPopupTemplate",
            new WinPeInfoViewModel(option.Mode.GetName(option.DeviceType), option.DeviceType, option.IsWinPeOnly, option.RequiresDirectConnection));
    }

    [RelayCommand]
    private Task ShowSecureEraseInfo() => ShowGuide(
        StringConstants.SecureEraseInfo_Caption,
        "SecureEraseInfoPopupTemplate",
        new SecureEraseInfoViewModel());

    [RelayCommand]
    private Task ShowVerifyInfo()
    {
        // Falls back to 0 when there is no target.
        var logicalSectorSize = TargetSelection?.Target?.DeviceInfo.LogicalSectorSize ?? 0;

        return ShowGuide(
            StringConstants.EraseVerifyInfo_Caption,
            "EraseVerifyInfoPopupTemplate",
            new EraseVerifyInfoViewModel(logicalSectorSize));
    }

    private async Task ShowGuide<TViewModel>(string caption, string templateName, TViewModel viewModel)
        where TViewModel : class
    {
        // Any failure while building or showing the popup is logged as a warning and swallowed, so
        // the info commands never fault.
        try
        {
            var popup = new PopupBuilder()
                .WithCaption(caption)
                .WithPrimaryButtonName(StringConstants.WinPeInfo_Close)
                .WithInnerTemplateName(templateName)
                .WithViewModel(viewModel)
                .BuildActionPopup<TViewModel>();

            await App.ShowDialog(popup);
            App.CloseDialog();
        }
        catch (Exception e)
        {
            __Logger.LogWarning(e, "Error showing {Guide} instructions", caption);
        }
    }

    /// <returns>The device to erase; null if the wait was abandoned</returns>
    private async Task<DeviceInfo> ConfirmDriveIsUnfrozen(DeviceInfo deviceInfo, EraseMode mode)
    {
        // Drives or modes that do not need the check go straight through.
        if (!__FrozenDriveCheck.IsNeeded(mode, deviceInfo))
        {
            return deviceInfo;
        }

        DialogResult? result;
        try
        {
            result = await WaitWhileFrozen(deviceInfo);
        }
        catch (Exception e)
        {
            // A failed check does not block the erase. The original device is used.
            __Logger.LogWarning(e, "Error checking ATA security state before erase");

            return deviceInfo;
        }

        switch (result)
        {
            // A null result means the drive was not frozen.
            case null:
                return deviceInfo;
            // After the user confirms, the device is read again because its state changed while
            // the popup was open.
            case DialogResult.Ok:
                return await FindAgain(deviceInfo);
            // Any other answer, such as Cancel, returns null, and Erase then stops.
            default:
                return null;
        }
    }

    /// <summary>
    /// Null when the drive is not frozen; else the answer of the popup that waits, polling the
    /// drive, until the user has unfrozen it (Ok) or gives up.
    /// </summary>
    private async Task<DialogResult?> WaitWhileFrozen(DeviceInfo deviceInfo)
    {
        // The watch lives until this method returns, so it stays open for the whole time the popup
        // is polling.
        using var watch = __FrozenDriveCheck.Watch(deviceInfo);
        // Only a first reading of Frozen opens the popup. Any other status returns null at once.
        if (await watch.Read(CancellationToken.None) != FrozenDriveStatus.Frozen)
        {
            return null;
        }

        // The model polls through the same watch's Read. Start is called before the dialog is
        // shown, so polling is already running when the popup appears.
        using var model = new FrozenWaitViewModel(watch.Read, logger: __Logger);
        var popup = new PopupBuilder()
            .WithCaption(StringConstants.FrozenInfo_Caption)
            .WithPrimaryButtonName(StringConstants.Continue)
            .WithSecondaryButtonName(StringConstants.Cancel)
            .WithInnerTemplateName("FrozenWaitPopupTemplate")
            .WithViewModel(model)
            .BuildActionPopup<FrozenWaitViewModel>();
        model.Start();

        var dialog = await App.ShowDialog(popup);
        App.CloseDialog();
        return dialog.Result;
    }

    private async Task<DeviceInfo> FindAgain(DeviceInfo deviceInfo)
    {
        try
        {
            // Runs on a worker thread with the long request. Only DeviceNotFoundException is
            // caught here, and other errors reach Erase.
            return await Task.Run(() => __DeviceService.GetDeviceInfo(deviceInfo.ToDeviceId(), GetDevicesRequest.LongRequest));
        }
        catch (DeviceNotFoundException)
        {
            await ShowDriveInaccessibleError(deviceInfo.Model);

            return null;
        }
    }

    /// <summary>
    /// Indica que debe eliminar los datos del destino con las opciones seleccionadas.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanErase))]
    private async Task Erase()
    {
        // Mode validation comes first, so an invalid mode stops the erase before any drive checks.
        if (!Modes.ValidateNow()) return;

        // Kept as a guard even though CanErase requires a target.
        if (TargetSelection.Target == null)
        {
            __Logger.LogWarning("Try to navigate without any selected devices.");

            return;
        }

        // The mode and device are read before any await, so later mode changes in the UI do not
        // affect this run.
        var mode = Modes.Mode;
        var deviceInfo = TargetSelection.Target.DeviceInfo;

        if (!IsValidDrive(deviceInfo))
        {
            await ShowDriveInaccessibleError(deviceInfo.Model);

            return;
        }

        // The checked device may be replaced by a freshly read one, and that one is used for the
        // unmount and the settings.
        deviceInfo = await ConfirmDriveIsUnfrozen(deviceInfo, mode);
        if (deviceInfo == null)
        {
            return;
        }

        var result = await __UnMountableService.TryUnmountDrive(deviceInfo.ToDeviceId(), ProcessType.Erase);

        switch (result)
        {
            // Options are created only if the dialog was never opened. Otherwise the user's edited
            // options are kept.
            case UnmountResult.Success:
                InitializeOptions(DeviceRangeInfo.FromDeviceInfo(deviceInfo));

                var navigationModel = BuildNavigationModel(deviceInfo, mode);

                NavigateTo(ApplicationView.EraseInProgress, navigationModel);

                break;
            // Results other than Success and Failed do nothing.
            case UnmountResult.Failed:
                await App.ShowError(Str.Get("Unmount_Target_Device_Error"));

                break;
        }
    }

    [RelayCommand(CanExecute = nameof(CanOpenOptions))]
    private async Task Options()
    {
        var deviceInfo = DeviceRangeInfo.FromDeviceInfo(TargetSelection.Target?.DeviceInfo);
        // When the mode does not apply a range, the dialog gets a whole-drive copy and only the
        // non-range settings are kept afterwards.
        var isRangeReadOnly = !Modes.AppliesRange;
        InitializeOptions(deviceInfo);

        // RequestActionDialog is called on a worker thread, presumably because it blocks until the
        // user answers. The answer is applied back on the UI thread.
        __EraseOptions.SetIsDiskRangeChanged(deviceInfo.SizeInBytes);

        // The dialog edits a copy, so cancelling leaves __EraseOptions unchanged.
        var content = isRangeReadOnly ? __EraseOptions.WithWholeDriveRange() : __EraseOptions.Clone();
        var requestData = new UserRequestModel<BaseRequestData>()
        {
            UserActionRequest = UserActionRequest.ShowEraseOptions,

            RequestData = CreateBaseRequestData(deviceInfo),
            ViewModel = content,
            ProcessType = ProcessType.Erase,
        };

        var dialog = await Task.Run(() => __MainWindowsViewModel.RequestActionDialog(requestData));

        // A null dialog or any result other than Ok discards the edits.
        if (dialog?.Result == DialogResult.Ok)
        {
            if (dialog.Data is not EraseOptionViewModel eraseOptions)
            {
                __Logger.LogWarning("Can't save Options. Not excepted type.");
                return;
            }

            if (isRangeReadOnly)
            {
                __EraseOptions.TakeNonRangeSettingsFrom(eraseOptions);
            }
            else
            {
                // The edited copy replaces the options, and the range-changed flag is recomputed
                // against the drive size.
                __EraseOptions = eraseOptions;
                __EraseOptions.SetIsDiskRangeChanged(deviceInfo.SizeInBytes);
            }

            __RecentSettingsRepository.Update(it =>
            {
                it.EraseProcessSettings.IsMountTarget = __EraseOptions.IsMountTarget;
                if (isRangeReadOnly)
                {
                    // With a read-only range, the file system is taken from the whole-drive
                    // selection and the saved range is left alone.
                    it.EraseProcessSettings.FileSystemAfterErase = __EraseOptions.SelectedFileSystemForWholeDrive;
                }
                else
                {
                    it.EraseProcessSettings.FileSystemAfterErase = __EraseOptions.SelectedFileSystem;
                    __ProcessViewModelHelper.FillProcessSettingsRange(it.EraseProcessSettings, __EraseOptions);
                }
            });

            // Keeps SaveRange, and therefore ShowsSavedRange, in line with the dialog result.
            SaveRange = __EraseOptions.SaveRange;
        }
    }

    /// <summary>
    /// Inicializa el ViewModel de las opciones con los últimos guardados.
    /// </summary>
    private void InitializeOptions(DeviceRangeInfo selectedDeviceInfo, bool force = false)
    {
        // Without force, options that already exist are kept. Only a target change passes true.
        if (__EraseOptions != null && !force)
        {
            return;
        }

        var eraseProcessSettings = __RecentSettingsRepository.Get().EraseProcessSettings;

        var (bytesStart, bytesEnd) = __ProcessViewModelHelper
            .GetProcessRange(eraseProcessSettings, selectedDeviceInfo.SizeInBytes);

        __EraseOptions = new EraseOptionViewModel()
        {
            DriveSizeInBytes = selectedDeviceInfo.SizeInBytes,

            BytesStart = bytesStart,
            BytesEnd = bytesEnd,
            SaveRange = eraseProcessSettings.SaveRange,

            IsMountTarget = eraseProcessSettings.IsMountTarget,
            IsFormatEnabled = eraseProcessSettings.FileSystemAfterErase != FileSystemType.None,
            IsExFatSelected = eraseProcessSettings.FileSystemAfterErase == FileSystemType.exFAT,
            IsNtfsSelected = eraseProcessSettings.FileSystemAfterErase == FileSystemType.NTFS,
            IsDiskRangedChanged = eraseProcessSettings.IsDiskRangedChanged,
            ShutdownOnSuccess = eraseProcessSettings.ShutdownOnSuccess,
        };

        SaveRange = __EraseOptions.SaveRange;
    }

    private TargetNavigationModel BuildNavigationModel(DeviceInfo deviceInfo, EraseMode mode)
    {
        var dataSource = DataSourceModel.FromDeviceInfo(deviceInfo);

        // Combines the chosen mode, the current plan, the sanitize pattern and the options.
        // __EraseOptions is set by Erase before this call.
        var settings = __EraseSettingsFactory.Create(
            dataSource.Id,
            mode,
            __EraseMode.ToSelection(),
            Modes.SanitizePattern,
            __EraseOptions);

        return new TargetNavigationModel()
        {
            Target = dataSource,
            Settings = settings,
        };
    }

    protected override void Dispose(bool disposing)
    {
        // Removes all five handlers added in the constructor before the base disposal and the
        // target unload.
        Modes.Changed -= OnModesChanged;
        Modes.SanitizePatternSaved -= OnSanitizePatternSaved;
        Modes.SelectedModeSaved -= OnSelectedModeSaved;
        TargetSelection.TargetChanged -= TargetDeviceChanged;
        __EraseMode.PlanChanged -= OnErasePlanChanged;
        base.Dispose(disposing);
        TargetSelection.Unload();
    }
}
