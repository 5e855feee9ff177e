/*
 * Drives the clone screen. It watches source and target selection, keeps one set of image options
 * (byte range, hash type, mount target), and persists option edits to the recent-settings store.
 * On clone it confirms a boot source with the user, unmounts the target, builds clone settings
 * from the options and navigates to CloneInProgress. OnNavigated subscribes to the selection
 * events and OnNavigatedFrom removes them, so the two calls must stay paired.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using SelmeZa.BL.Clone;
using SelmeZa.BL.Settings;
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB.ProcessSettings;
using SelmeZa.Domain.Entities.UserInteraction;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Services.LiteDB;
using SelmeZa.UI.ApplicationNavigation;
using SelmeZa.UI.Controls;
using SelmeZa.UI.Controls.Buttons;
using SelmeZa.UI.Controls.Modal;
using SelmeZa.UI.Controls.Modal.BasePopups;
using SelmeZa.UI.Controls.Modal.ViewModels;
using SelmeZa.UI.Controls.Selectors;
using SelmeZa.UI.Interfaces;
using SelmeZa.UI.Models;
using SelmeZa.UI.Services;
using SelmeZa.UI.Views.Base;
using SelmeZa.UI.Views.BaseViewModels;
using System.Diagnostics;
using System.Threading.Tasks;

namespace SelmeZa.UI.Views.Clone;

public partial class CloneViewModel : ViewModelBase, IViewModelWithSaveRange
{
    private readonly MainWindowsViewModel __MainWindowsViewModel;
    private readonly ProcessSettingsBuilder __ProcessSettingsBuilder;
    private readonly UnMountableService __UnMountableService;
    private readonly SelmeZa.Common.Interfaces.IWinPEService __WinPEService;
    /// <summary>
    /// This stays null until InitializeOptions builds it. Later calls keep the existing instance
    /// unless forced, so edits made in Options survive until the source changes.
    /// </summary>
    private ImageOptionViewModel __ImageOptions;
    /// <summary>
    /// This caches the WinPE check: the service is asked at most once per instance, and a missing
    /// service counts as not running in WinPE.
    /// </summary>
    private bool? __IsRunningInWinPE;
    private bool IsRunningInWinPE => __IsRunningInWinPE ??= __WinPEService?.IsRunningInWinPE() ?? false;
    protected readonly ProcessesRecentSettingsRepository __RecentSettingsRepository;
    private readonly ProcessViewModelHelper __ProcessViewModelHelper = new();

    [ObservableProperty] private SourceTargetSelectionViewModel __SourceTargetSelection;
    [ObservableProperty] private bool __SaveRange;
    [ObservableProperty] private bool __ShowInfoBanner;
    [ObservableProperty] private bool __IsInfoBannerDismissed;
    [ObservableProperty] private DisableType __CloneButtonState = DisableType.Disabled;

    public CloneViewModel(
        UnMountableService             unmountService,
        MainWindowsViewModel           mainWindowsViewModel,
        ProcessSettingsBuilder         processSettingsBuilder,
        DatabaseContext                dbContext,
        SourceTargetSelectionViewModel sourceTargetSelectionViewModel,
        SelmeZa.Common.Interfaces.IWinPEService winPEService)
    {
        __MainWindowsViewModel     = mainWindowsViewModel;
        __ProcessSettingsBuilder   = processSettingsBuilder;
        __UnMountableService       = unmountService;
        __WinPEService            = winPEService;
        __RecentSettingsRepository = dbContext.RecentSettings;

        SourceTargetSelection                     = sourceTargetSelectionViewModel;
        SourceTargetSelection.NoTargetsExplanation = Str.Get("No_Targets_Clone_explanation");
    }

    public override void OnNavigated(object navigationModel = null)
    {
        base.OnNavigated(navigationModel);

        // The dismissal is reset on every visit, so a banner dismissed earlier can reappear after
        // returning to this view.
        IsInfoBannerDismissed = false;
        ShowInfoBanner        = false;

        SourceTargetSelection.SourceChanged += SourceChanged;
        SourceTargetSelection.TargetChanged += SourceOrTargetChanged;
        SourceTargetSelection.Load();
        // A manual call after Load re-evaluates CanClone, which refreshes the command state and
        // the button appearance for whatever Load selected.
        SourceOrTargetChanged(null, null);
        SaveRange = __RecentSettingsRepository.Get().CloneProcessSettings.SaveRange;
    }

    private void SourceChanged(Controls.DeviceBox.DeviceBox oldValue, Controls.DeviceBox.DeviceBox newValue)
    {
        // With force set, a newly chosen source rebuilds the options, so the range is recomputed
        // against that device's size.
        SourceOrTargetChanged(oldValue, newValue);

        if (newValue != null)
        {
            var diskRange = DeviceRangeInfo.FromDeviceInfo(newValue.DeviceInfo);
            InitializeOptions(diskRange, true);
        }

        UpdateInfoBannerVisibility();
    }

    private void UpdateInfoBannerVisibility()
    {
        if (IsRunningInWinPE)
        {
            ShowInfoBanner = false;
            return;
        }

        // The banner shows only for a boot source outside WinPE that the user has not dismissed
        // during this visit.
        var isBoot = SourceTargetSelection.Source?.DeviceInfo.IsBoot ?? false;
        ShowInfoBanner = isBoot && !IsInfoBannerDismissed;
    }

    [RelayCommand]
    private void DismissInfoBanner()
    {
        IsInfoBannerDismissed = true;
        ShowInfoBanner = false;
    }

    [RelayCommand]
    private void OpenGuide()
    {
        // UseShellExecute lets the OS open the address with its default handler rather than
        // treating it as an executable.
        Process.Start(new ProcessStartInfo("https://product.example/winpe") { UseShellExecute = true });
    }

    [RelayCommand]
    private void OpenDownload()
    {
        Process.Start(new ProcessStartInfo("https://product.example/download-winpe") { UseShellExecute = true });
    }

    private void SourceOrTargetChanged(Controls.DeviceBox.DeviceBox oldValue, Controls.DeviceBox.DeviceBox newValue)
    {
        UpdateCanExecute();
    }

    private void UpdateCanExecute()
    {
        CloneCommand.NotifyCanExecuteChanged();
        OptionsCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// As a side effect, this sets the button state. For example, with only a source selected the
    /// state becomes HalfDisabled and the method returns false; with both selected it becomes
    /// Enabled and returns true.
    /// </summary>
    private bool CanClone()
    {
        var source = SourceTargetSelection.Source != null;
        var target = SourceTargetSelection.Target != null;

        if (source && target)
            CloneButtonState = DisableType.Enabled;
        else if (source || target)
        {
            if(CloneButtonState != DisableType.HalfDisabled)
                CloneButtonState = DisableType.HalfDisabled;
        }
        else
            CloneButtonState = DisableType.Disabled;

        return source && target;
    }

    [RelayCommand(CanExecute = nameof(CanClone))]
    private async Task Clone()
    {
        var sourceDevice = SourceTargetSelection.Source;
        var targetDevice = SourceTargetSelection.Target;

        if (sourceDevice == null || targetDevice == null)
        {
            __Logger.LogInformation("No selected devices");
            return;
        }

        // Each drive is checked in turn, so an invalid source is reported before the target is
        // looked at.
        if (!IsValidDrive(sourceDevice.DeviceInfo))
        {
            await ShowDriveInaccessibleError(sourceDevice.DeviceInfo.Model);
            return;
        }

        if (!IsValidDrive(targetDevice.DeviceInfo))
        {
            await ShowDriveInaccessibleError(targetDevice.DeviceInfo.Model);
            return;
        }

        await ExecuteClone();
    }

    [RelayCommand]
    private async Task StartClone()
    {
        await ExecuteClone();
    }

    private async Task ExecuteClone()
    {
        var sourceDevice = SourceTargetSelection.Source;
        var targetDevice = SourceTargetSelection.Target;

        if (sourceDevice == null || targetDevice == null)
            return;

        // A boot source needs explicit confirmation; any answer other than Yes abandons the clone
        // before anything is unmounted.
        if (sourceDevice.DeviceInfo.IsBoot)
        {
            var shouldContinue = await App.ShowDialog(new UserRequestModel
            {
                UserRequest   = UserRequest.UnplugBootDriveClone,
                ProcessType = ProcessType.Clone
            });
            if (shouldContinue != DialogResult.Yes)
                return;
        }

        // The target is unmounted before navigating. Only Success proceeds, Failed shows an error,
        // and any other result returns silently.
        var cloneType = await __UnMountableService.TryUnmountDrive(targetDevice.DeviceInfo.ToDeviceId(), ProcessType.Clone);

        switch (cloneType)
        {
            case UnmountResult.Success:
                // Without force, options already edited in Options are kept; they are only built
                // here if none exist yet.
                InitializeOptions(DeviceRangeInfo.FromDeviceInfo(sourceDevice.DeviceInfo), false);
                var cloneSettingsModel = BuildNavigationModel(sourceDevice.DeviceInfo, targetDevice.DeviceInfo);

                __NavigationService.Navigate(ApplicationView.CloneInProgress, cloneSettingsModel);
                break;
            case UnmountResult.Failed:
                await App.ShowError(Str.Get("Unmount_Target_Device_Error"));
                break;
            default:
                return;
        }
    }

    [RelayCommand(CanExecute = nameof(CanClone))]
    private async Task Options()
    {
        // The range comes from the current source's size and is passed both to the dialog data and
        // to SetIsDiskRangeChanged below.
        var diskRange = DeviceRangeInfo.FromDeviceInfo(SourceTargetSelection.Source?.DeviceInfo);
        InitializeOptions(diskRange, false);

        // The options dialog is requested from a worker task, since RequestActionDialog blocks until
        // the user answers; __ImageOptions and SaveRange are assigned back on the UI thread.
        // The dialog edits a clone of the options, so cancelling leaves __ImageOptions as it
        // was. Only an Ok result replaces it with the edited copy.
        var clonedOptions     = __ImageOptions.Clone();
        var actionRequestData = new UserRequestModel<BaseRequestData>
        {
            UserActionRequest = UserActionRequest.ShowImageOptions,
            RequestData       = CreateBaseRequestData(diskRange),
            ViewModel         = clonedOptions,
            ProcessType       = ProcessType.Clone
        };
        
        var dialogModel = await Task.Run(() => __MainWindowsViewModel.RequestActionDialog(actionRequestData));

        if (dialogModel?.Result == DialogResult.Ok)
        {
            // If the returned data is not an ImageOptionViewModel, the field becomes null, and the
            // next InitializeOptions call rebuilds it from stored settings.
            __ImageOptions = dialogModel.Data as ImageOptionViewModel;

            if (__ImageOptions == null)
            {
                __Logger.LogWarning("Can't save range. options is null");
                return;
            }

            __ImageOptions.SetIsDiskRangeChanged(diskRange.SizeInBytes);
            // The edited values are written to the recent settings so the next visit, or a new
            // source, starts from them.
            __RecentSettingsRepository.Update(it =>
            {
                it.CloneProcessSettings.IsMountTarget = __ImageOptions.IsMountTarget;
                it.CloneProcessSettings.HashType =__ImageOptions.SelectedHashType;
                it.CloneProcessSettings.IsDiskRangedChanged = __ImageOptions.IsDiskRangedChanged;
                __ProcessViewModelHelper.FillProcessSettingsRange(it.CloneProcessSettings, __ImageOptions);
            });

            SaveRange = __ImageOptions.SaveRange;
        }
    }

    /// <summary>
    /// Options are built from the stored clone settings, with the byte range fitted to the given
    /// device size by GetProcessRange.
    /// </summary>
    private void InitializeOptions(DeviceRangeInfo selectedDeviceInfo, bool force)
    {
        if (__ImageOptions != null && !force)
            return;

        var cloneSettings = __RecentSettingsRepository.Get().CloneProcessSettings;
        var (bytesStart, bytesEnd) = __ProcessViewModelHelper.GetProcessRange(cloneSettings, selectedDeviceInfo.SizeInBytes);
        __ImageOptions = new CloneOptionViewModel
        {
            BytesStart            = bytesStart,
            BytesEnd              = bytesEnd,
            SaveRange             = cloneSettings.SaveRange,
            IsMountTarget         = cloneSettings.IsMountTarget,
            SelectedHashType      = cloneSettings.HashType,
            IsDiskRangedChanged   = cloneSettings.IsDiskRangedChanged,
        };

        // This keeps the view's SaveRange in step with the options that were just built.
        SaveRange = __ImageOptions.SaveRange;
    }

    private SourceTargetNavigationModel BuildNavigationModel(DeviceInfo selectedSourceDeviceInfo, DeviceInfo selectedTargetDeviceInfo)
    {
        var source = DataSourceModel.FromDeviceInfo(selectedSourceDeviceInfo);
        var target = DataSourceModel.FromDeviceInfo(selectedTargetDeviceInfo);

        var settings = __ProcessSettingsBuilder
            .WithSourceTarget(source.Id, target.Id)
            .WithRangeSettings(__ImageOptions.BytesStart, 1 + __ImageOptions.BytesEnd - __ImageOptions.BytesStart, __ImageOptions.IsDiskRangedChanged)
            .WithHashSettings(__ImageOptions.SelectedHashType)
            .WithMountTargetSettings(__ImageOptions.IsMountTarget)
            .WithShutdownOnSuccess(__ImageOptions.ShutdownOnSuccess)
            .BuildCloneSettings();

        // No RunningProcessId is set, so this model describes a new clone rather than an existing
        // process.
        var navigationModel = new SourceTargetNavigationModel
        {
            Source   = source,
            Target = target,
            Settings = settings,
        };

        return navigationModel;
    }

    public override void OnNavigatedFrom()
    {
        base.OnNavigatedFrom();
        // Unsubscribing here keeps repeated visits from attaching the handlers more than once.
        SourceTargetSelection.SourceChanged -= SourceChanged;
        SourceTargetSelection.TargetChanged -= SourceOrTargetChanged;
        SourceTargetSelection.Unload();
        ShowInfoBanner = false;
    }
}
