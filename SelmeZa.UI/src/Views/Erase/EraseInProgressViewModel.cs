/*
 * Drives the screen of an erase that is running or has finished. On navigation it takes the target
 * and erase settings, fills the devices and statistics cards, and decides whether the erase was
 * already running or is started here and whether its progress is known. ApplyTask turns settings
 * and status into display state: mode, device type, map style, progress and throughput visibility.
 * It runs from OnNavigated and from UpdateViewAfterSetupProcess. For a firmware erase, FollowMap
 * drives the bar from the erase map through ProgressOverride, and it reruns whenever the map
 * values, the firmware flag or the shared statistics' IsFinishing change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using SelmeZa.BL.Erase;
using SelmeZa.BL.Erase.Progress;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;
using SelmeZa.UI.Controls.Charts.SpeedChart;
using SelmeZa.UI.Controls.EraseMap;
using SelmeZa.UI.Controls.Modal;
using SelmeZa.UI.Controls.Modal.ViewModels;
using SelmeZa.UI.Controls.Widgets;
using SelmeZa.UI.Models;
using SelmeZa.UI.Services;
using SelmeZa.UI.Utils;
using SelmeZa.UI.Views.BaseViewModels;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views.Erase;

public partial class EraseInProgressViewModel : ProcessInProgressViewModel<EraseSettings, TargetNavigationModel>
{
    [ObservableProperty] private IProcessStatistics? __CurrentProcessStatistics;
    [ObservableProperty] private DevicesCardViewModel __DevicesCardViewModel;

    [ObservableProperty] private StatisticsCardViewModel __StatisticsCardViewModel;

    [ObservableProperty] private bool __IsFirmwareErase;

    [ObservableProperty] private EraseMapStyle __MapStyle;

    [ObservableProperty] private EraseMode __Mode;

    [ObservableProperty] private DeviceType __TargetDeviceType;

    [ObservableProperty] private bool __HasProgressData = true;

    /// <summary>
    /// Share of the map completed once finishing; FollowMap scales it over the rest of the bar, so
    /// a share of 1 gives 100.
    /// </summary>
    [ObservableProperty] private double __MapCompletionShare;

    [ObservableProperty] private bool __IsMapCompletionShown;

    /// <summary>
    /// Map front position while erasing; null clears the progress override in FollowMap.
    /// </summary>
    [ObservableProperty] private double? __MapFrontProgress;

    [ObservableProperty] private bool __IsEraseUnderway;

    [ObservableProperty] private bool __IsEraseStartedHere;

    [ObservableProperty] private ProcessStatus __MapStatus;

    /// <summary>
    /// Displayed progress, clamped to 0–100, captured when finishing starts; the base from which
    /// the completion share fills the bar.
    /// </summary>
    private double __BarStart;

    private readonly IRunningProcessesService __RunningProcessesService;
    private readonly IDialogService __DialogService;
    private readonly IDeviceService __DeviceService;
    private readonly IProcessesRepository __ProcessesRepository;
    private readonly EraseProgressExpectation __ProgressExpectation;

    public EraseInProgressViewModel(MainWindowsViewModel mainWindowsViewModel,
        ProcessStatisticsViewModel processStatisticsViewModel, IResolveProcessService resolveProcessService,
        DevicesCardViewModel devicesCardViewModel, StatisticsCardViewModel statisticsCardViewModel,
        IApplicationSettingsRepository applicationSettingsRepository,
        IRunningProcessesService runningProcessesService, IBadBlockService badBlockService,
        IDialogService dialogService, IDeviceService deviceService,
        IProcessesRepository processesRepository, EraseProgressExpectation progressExpectation)
        : base(resolveProcessService, mainWindowsViewModel, processStatisticsViewModel,
            applicationSettingsRepository, badBlockService)
    {
        __DeviceService = deviceService;
        __ProcessesRepository = processesRepository;
        __ProgressExpectation = progressExpectation;
        __DevicesCardViewModel = devicesCardViewModel;
        __StatisticsCardViewModel = statisticsCardViewModel;
        __RunningProcessesService = runningProcessesService;
        __DialogService = dialogService;

        // Adopt a later background state (finishing or a new status) without a fresh navigation.
        processStatisticsViewModel.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(ProcessStatisticsViewModel.IsFinishing))
            {
                OnFinishingChanged();
            }
            else if (e.PropertyName == nameof(ProcessStatisticsViewModel.ProcessStatus))
            {
                // Keeps the map's status in step with later status changes of the shared
                // statistics.
                MapStatus = ProcessStatisticsViewModel.ProcessStatus;
            }
        };
    }

    public override void OnNavigated(object? navigationModel = null)
    {
        base.OnNavigated(navigationModel);

        // base.OnNavigated has already run when a wrong model type throws here.
        if (navigationModel is not TargetNavigationModel targetModel)
            throw new ArgumentException("Navigation model is not TargetNavigationModel in erase");

        // With neither a target id nor a running process id, nothing is set up: NavigationModel
        // and the cards keep their previous state.
        if ((targetModel.Target.Id == null) && targetModel.RunningProcessId == null)
        {
            __Logger.LogInformation("Try to start erase on empty device shortId");
            return;
        }

        NavigationModel = targetModel;
        // A recorded finished status wins over the live one, so a reopened record shows its final
        // state.
        if (targetModel.Settings is EraseSettings settings)
            ApplyTask(settings, targetModel.FinishedStatus ?? ProcessStatisticsViewModel.ProcessStatus);

        DevicesCardViewModel.Target = targetModel.Target;
        DevicesCardViewModel.Header = Str.Get("Erase");
        DevicesCardViewModel.ProcessStatisticsViewModel = ProcessStatisticsViewModel;
        DevicesCardViewModel.IsTargetFile = false;

        StatisticsCardViewModel.Header = Str.Get("Stats");
        StatisticsCardViewModel.ProcessedLabel = Str.Get("Stats_Erased");
        StatisticsCardViewModel.ProcessStatisticsViewModel = ProcessStatisticsViewModel;
        StatisticsCardViewModel.ShowEraseCheckInfoCommand = ShowEraseCheckInfoCommand;

        // No process id was passed in, so any process still running for this target is looked up;
        // the id stays null if none is found.
        if (NavigationModel.RunningProcessId == null)
            NavigationModel.RunningProcessId = __RunningProcessesService
                .GetProcess(null, NavigationModel.Target.Id)?.Id;
        // When opened as finished both flags are false; otherwise exactly one of them is true.
        IsEraseUnderway = !NavigationModel.IsOpenedAsFinished && NavigationModel.RunningProcessId != null;
        IsEraseStartedHere = !NavigationModel.IsOpenedAsFinished && NavigationModel.RunningProcessId == null;

        // Settings that are not EraseSettings give a null mode, which counts as known progress.
        ProcessStatisticsViewModel.IsProgressKnown =
            IsProgressExpectedKnown((targetModel.Settings as EraseSettings)?.Mode);
        AfterNavigated();
        SnapToRunningProgress();
        MapStatus = targetModel.FinishedStatus ?? ProcessStatisticsViewModel.ProcessStatus;
    }

    protected override ProcessType ProcessType => ProcessType.Erase;

    protected override ObservableCollection<SpeedGraphDevice> CreateSpeedGraph()
        => new()
        {
            new SpeedGraphDevice(NavigationModel.Target.Id, NavigationModel.Target.Name,
                NavigationModel.Settings.RangeSettings.ByteOffset, NavigationModel.Settings.RangeSettings.EndOffset)
        };

    protected override void UpdateViewAfterSetupProcess()
    {
        var settings = CurrentProcess.GetSettings<EraseSettings>();
        // Without erase settings on the process, the display set up during navigation stays as it
        // was.
        if (settings == null)
            return;

        // Rerun with the process's own status, which may differ from the one used at navigation.
        ApplyTask(settings, CurrentProcess.Status);
        DevicesCardViewModel.ErasePlanSummary = ErasePlanFormatter.Format(settings, TargetDeviceType);
        DevicesCardViewModel.ErasePlanTip = ErasePlanFormatter.FormatTip(settings, TargetDeviceType);
        DevicesCardViewModel.IsSanitizeFoundRunning = settings.TracksRunningSanitize;
        ProcessStatisticsViewModel.IsSanitizeFoundRunning = settings.TracksRunningSanitize;
    }

    /// <summary>
    /// Whether the progress of the erase is known: always for a finished record, from the running
    /// process if there is one, otherwise from the expectation for the erase mode, if any.
    /// </summary>
    private bool IsProgressExpectedKnown(EraseMode? mode)
    {
        // A finished record is checked first, so it never depends on a running process or an
        // expectation.
        if (NavigationModel.IsOpenedAsFinished)
            return true;

        if (__RunningProcessesService.TryGetProcess(NavigationModel.RunningProcessId, out var running))
            return running.Statistics.IsProgressKnown;

        // Example: no running process and mode null gives true; with a mode, the expectation for
        // that mode and target decides.
        return !mode.HasValue || __ProgressExpectation.IsKnown(mode.Value, NavigationModel.Target.Id);
    }

    /// <summary>
    /// A view opened or reopened during a running erase picks the running progress up at once —
    /// there are no updates yet, so there is nothing to catch up with.
    /// </summary>
    private void SnapToRunningProgress()
    {
        if (NavigationModel.IsOpenedAsFinished || !__RunningProcessesService.TryGetProcess(NavigationModel.RunningProcessId, out var running))
            return;

        // The snapping flag is raised only around this single assignment of the running progress.
        ProcessStatisticsViewModel.IsProgressSnapping = true;
        ProcessStatisticsViewModel.Progress = running.Statistics.Progress;
        ProcessStatisticsViewModel.IsProgressSnapping = false;
    }

    private void ApplyTask(EraseSettings settings, ProcessStatus status)
    {
        var mode = settings.Mode;
        var hasProgressData = EraseProgressRules.HasProgressData(mode, NavigationModel.IsOpenedAsFinished, status);
        Mode = mode;
        // Set before FormatRange below, which reads it.
        TargetDeviceType = StoredTargetDeviceType();
        DevicesCardViewModel.EraseRange = ErasePlanFormatter.FormatRange(mode, TargetDeviceType);
        // Every non-overwrite mode counts as a firmware erase; a change here triggers FollowMap
        // through the generated change hook.
        IsFirmwareErase = !mode.IsOverwrite();
        MapStyle = mode.IsCryptoErase() ? EraseMapStyle.Crypto : EraseMapStyle.Front;
        HasProgressData = hasProgressData;
        StatisticsCardViewModel.ShowsProgress = hasProgressData;
        // A firmware erase overwrites nothing, so there is no throughput to speak of.
        StatisticsCardViewModel.ShowsThroughput = !IsFirmwareErase;
    }

    private DeviceType StoredTargetDeviceType()
    {
        // Unknown when there is no target, no id, or no stored data source for it.
        var id = NavigationModel.Target?.Id;
        return id == null
            ? DeviceType.Unknown
            : __ProcessesRepository.FindDataSource(id)?.DeviceType ?? DeviceType.Unknown;
    }

    /// <summary>
    /// Pause is offered for any mode whose interruption kind is not None.
    /// </summary>
    protected override bool IsPauseAllowed => Mode.GetInterruption() != EraseInterruption.None;
    /// <summary>
    /// Example: Success never resumes; Failed resumes only if the settings allow it; any other
    /// status always resumes.
    /// </summary>
    protected override bool CanResumeFinished(ProcessStatus status) =>
        status != ProcessStatus.Success && (status != ProcessStatus.Failed || GetSettings().CanResume());

    /// <summary>
    /// Only firmware erases ask for a time-left estimate.
    /// </summary>
    protected override bool RequiresTimeLeftEstimate => IsFirmwareErase;

    /// <summary>
    /// Crypto Erase has no steps or phases, so no elapsed time is shown while it runs.
    /// </summary>
    protected override bool ShowsElapsedWhileRunning => !Mode.IsCryptoErase();

    /// <summary>
    /// A firmware erase shows the main task as complete only once the map completion is shown.
    /// </summary>
    protected override bool IsMainTaskCompletionShown => !IsFirmwareErase || IsMapCompletionShown;

    /// <summary>
    /// Once the wipe is done and only the block map is finished off, the bar must not jump back
    /// to where the wipe ended: it carries on from the position it stood still at, on up to 100 %,
    /// as the map catches up.
    /// </summary>
    private void OnFinishingChanged()
    {
        // The start is captured only when finishing turns on; when it turns off, FollowMap goes
        // back to the map front.
        if (ProcessStatisticsViewModel.IsFinishing)
            __BarStart = Math.Clamp(ProcessStatisticsViewModel.DisplayedProgress, 0, 100);
        FollowMap();
    }

    /// <summary>
    /// For a firmware erase the progress follows the erase map: its front while erasing, then from
    /// where the bar stood on up to 100 % as the map completes. Other erases keep their own progress.
    /// </summary>
    private void FollowMap()
    {
        // Worked example while finishing: bar start 80 and share 0.5 give 80 + 20 × 0.5 = 90.
        if (!IsFirmwareErase)
            ProcessStatisticsViewModel.ProgressOverride = null;
        else if (ProcessStatisticsViewModel.IsFinishing)
            ProcessStatisticsViewModel.ProgressOverride =
                __BarStart + (100 - __BarStart) * MapCompletionShare;
        else
            ProcessStatisticsViewModel.ProgressOverride = MapFrontProgress;
    }

    partial void OnIsFirmwareEraseChanged(bool value) => FollowMap();

    partial void OnMapCompletionShareChanged(double value) => FollowMap();

    /// <summary>
    /// Completion visibility feeds IsMainTaskCompletionShown rather than the bar, so the statistics
    /// are refreshed instead of FollowMap.
    /// </summary>
    partial void OnIsMapCompletionShownChanged(bool value) => RefreshStatistics();

    partial void OnMapFrontProgressChanged(double? value) => FollowMap();

    /// <summary>
    /// The arms are tested in order and the first matching mode family gives the hint; other modes
    /// have no tooltip.
    /// </summary>
    protected override string? PauseButtonToolTip =>
        Mode switch
        {
            var mode when mode.IsSanitize() => Str.Get("EraseProgress_SanitizePauseHint"),
            var mode when mode.IsFormatNvm() => Str.Get("EraseProgress_FormatNvmPauseHint"),
            var mode when mode.IsSecureErase() => Str.Get("EraseProgress_SecureEraseStopUnavailableHint"),
            _ => null
        };

    [RelayCommand]
    private async Task ShowEraseCheckInfo()
    {
        try
        {
            // The popup's view model gets the target's logical sector size, or 0 when that cannot
            // be read.
            var actionPopup = new PopupBuilder()
                .WithCaption(StringConstants.EraseVerifyInfo_Caption)
                .WithPrimaryButtonName(StringConstants.WinPeInfo_Close)
                .WithInnerTemplateName("EraseVerifyInfoPopupTemplate")
                .WithViewModel(new EraseVerifyInfoViewModel(TargetBlockSize()))
                .BuildActionPopup<EraseVerifyInfoViewModel>();
            await __DialogService.ShowDialog(actionPopup);
            // Closed explicitly once the awaited dialog returns.
            __DialogService.CloseDialog();
        }
        catch (Exception e)
        {
            // Failures are only logged, so the command never throws into the UI.
            __Logger.LogWarning(e, "Error showing erase check guide");
        }
    }

    private int TargetBlockSize()
    {
        try
        {
            // Uses the cached device list; a missing device info or sector size yields 0.
            return __DeviceService.GetDeviceInfo(NavigationModel.Target.Id!.FromNameId<DeviceId>(),
                GetDevicesRequest.Cached)?.LogicalSectorSize ?? 0;
        }
        catch (Exception e)
        {
            // The target is gone or its block size cannot be read: the hint keeps to standard blocks.
            __Logger.LogDebug(e, "Can't read block size of erased drive");
            return 0;
        }
    }
}
