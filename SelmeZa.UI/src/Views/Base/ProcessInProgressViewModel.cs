/*
 * Shows a disk process on screen, either while it runs or after it has finished, and lets the user
 * pause or resume it. AfterNavigated builds the speed graphs and starts StartCurrentProcess on the
 * thread pool. GetProcess then loads a finished process from the DB, reattaches to a running one
 * by id, or creates a new one. RunProcess posts a UI polling loop that refreshes statistics until
 * __StopPolling is set, awaits the process result and hands it to OnProcessFinish. The
 * pause/resume command either stops the live process or rebuilds a finished one through
 * ResumeFinishedProcess, and __IsStartingOrResuming keeps a start and a resume from overlapping.
 * The class is its own IClient: processes receive this instance, and each call is forwarded to the
 * injected client.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using SelmeZa.BL;
using SelmeZa.BL.Backup;
using SelmeZa.BL.Erase;
using SelmeZa.BL.Process;
using SelmeZa.BL.Settings;
using SelmeZa.Common;
using SelmeZa.Common.Properties;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB;
using SelmeZa.Domain.Entities.Imaging;
using SelmeZa.Domain.Entities.UserInteraction;
using SelmeZa.Domain.Enums;
using SelmeZa.UI.ApplicationNavigation;
using SelmeZa.UI.Controls.Banners;
using SelmeZa.UI.Controls.Charts.SpeedChart;
using SelmeZa.UI.Controls.Modal.PopupsInnerContent;
using SelmeZa.UI.Converters;
using SelmeZa.UI.Models;
using SelmeZa.UI.Services;
using SelmeZa.UI.Utils;
using SelmeZa.UI.Views.BaseViewModels;

namespace SelmeZa.UI.Views.Base;

public abstract partial class ProcessInProgressViewModel<T, TU> : ViewModelBase, IClient
    where T : class, IBaseSettings
    where TU : BaseNavigationModel
{
    /// <summary>
    /// Throttles UpdateStatistics so the text fields change at most once per 500 ms. A forced
    /// refresh bypasses this by zeroing __LastStatisticsUpdate.
    /// </summary>
    private static readonly TimeSpan __StatisticsUpdateInterval = TimeSpan.FromMilliseconds(500);

    /// <summary>
    /// HasPhaseLasted compares against this value, so a preprocessing title or value appears only
    /// once that phase has run longer than one second. Shorter phases never show a title.
    /// </summary>
    private static readonly TimeSpan __PhaseTitleDelay = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Formats the estimated time that goes into the over-estimate text. One shared instance serves
    /// every view model.
    /// </summary>
    private static readonly StatisticsCardTimeConverter __TimeConverter = new();

    private readonly IResolveProcessService __ResolveProcessService;
    private readonly IApplicationSettingsRepository __AppSettingsRepository;
    private readonly IBadBlockService __BadBlockService;
    /// <summary>
    /// Receives every IClient call made on this view model. Processes are given this view model as
    /// their client, not this field.
    /// </summary>
    private readonly IClient __Client;
    private readonly IProcessService __ProcessService;
    private readonly IWinPEService __WinPEService;
    private readonly IUnmountService __UnmountService;

    /// <summary>
    /// Backing field for CurrentProcess. Assign through the property so that OnProcessChanged runs.
    /// </summary>
    private IProcess? __Process;
    /// <summary>
    /// Ends the RunProcess polling loop. Only PauseAction and Dispose set it, and nothing here sets
    /// it back to false.
    /// </summary>
    private bool __StopPolling;
    /// <summary>
    /// Stopwatch timestamp of the last throttled refresh. A value of 0 makes the next elapsed check
    /// pass at once.
    /// </summary>
    private long __LastStatisticsUpdate;
    /// <summary>
    /// Re-entry guard shared by StartCurrentProcess and ResumeFinishedProcess; a second call made
    /// while one is active returns without doing anything.
    /// </summary>
    private bool __IsStartingOrResuming;

    /// <summary>
    /// Created in InitializeDataVisualization. OnUpdateGraphs does nothing while it is still null.
    /// </summary>
    private SpeedGraphUpdater? __GraphUpdater;

    [ObservableProperty]
    public partial ProcessStatisticsViewModel ProcessStatisticsViewModel { get; set; }

    [ObservableProperty]
    public partial ObservableCollection<SpeedGraphDevice> GraphDevices { get; set; }

    /// <summary>
    /// Feeds CanPauseResumeProcess. The attribute makes PauseResumeProcessCommand re-query
    /// CanExecute whenever this value changes.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(PauseResumeProcessCommand))]
    private bool __CanPauseResume = true;

    /// <summary>
    /// While this is true the pause/resume command is disabled, because a formatting phase cannot
    /// be paused.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(PauseResumeProcessCommand))]
    public partial bool IsFormatting { get; set; }

    /// <summary>
    /// Starts hidden. SetResume shows it, and UpdateStatistics hides it again when the status
    /// leaves a running state.
    /// </summary>
    [ObservableProperty]
    private bool __IsPauseResumeInvisible = true;

    [ObservableProperty]
    public partial string ActionButtonContent { get; set; }

    [ObservableProperty]
    public partial string ActionButtonToolTip { get; set; }

    [ObservableProperty]
    public partial SpeedGraphMode SpeedGraphMode { get; set; }

    [ObservableProperty]
    public partial bool IsSwitchModeVisible { get; set; }

    [ObservableProperty]
    public partial bool IsSpeedGraphAnimationEnabled { get; set; }

    protected TU? NavigationModel { get; set; }

    /// <summary>
    /// Null before a process is resolved and again after OnProcessFinish clears it.
    /// PauseResumeProcess uses that null to decide to reopen the finished result from the DB.
    /// </summary>
    protected IProcess? CurrentProcess
    {
        get => __Process;
        private set
        {
            __Process = value;
            OnProcessChanged();
        }
    }

    /// <summary>
    /// True until the first statistics that have a nonzero ProcessBytesCount rebuild the graphs. It
    /// is reset to true after a finished process loads, so a resume rebuilds them again.
    /// </summary>
    private bool __IsFirstStatisticsUpdate = true;
    /// <summary>
    /// False until the first throttled progress assignment; that first assignment snaps into place
    /// instead of animating.
    /// </summary>
    private bool __IsProgressShown;
    /// <summary>
    /// The pass the graphs currently show. When statistics report a different pass, the graph
    /// devices are cleared and reloaded.
    /// </summary>
    private int __RenderedPass;

    /// <summary>
    /// These three flags only ever become true. Once formatting has been seen, every later
    /// preprocessing type stays in the formatting branch of UpdateStatistics.
    /// </summary>
    private bool __HasFormattingStarted;
    private bool __HasFormattingLasted;
    private bool __IsFormattingTitleShown;

    protected ProcessInProgressViewModel(
        IResolveProcessService resolveProcessService,
        IClient client,
        ProcessStatisticsViewModel processStatisticsViewModel,
        IApplicationSettingsRepository applicationSettingsRepository,
        IBadBlockService badBlockService)
    {
        // IProcessService, IWinPEService and IUnmountService come from the service locator, while
        // the other dependencies are passed in. The button starts with the Pause text.
        ProcessStatisticsViewModel = processStatisticsViewModel;
        __ResolveProcessService = resolveProcessService;
        __Client = client;
        __AppSettingsRepository = applicationSettingsRepository;
        __BadBlockService = badBlockService;
        __ProcessService = ApplicationServiceLocator.GetService<IProcessService>();
        __WinPEService = ApplicationServiceLocator.GetService<IWinPEService>();
        __UnmountService = ApplicationServiceLocator.GetService<IUnmountService>();

        ActionButtonContent = Str.Get(nameof(StringConstants.Pause));
    }

    protected abstract ProcessType ProcessType { get; }

    /// <summary>
    /// Prefers the settings of the live process. Otherwise it falls back to the navigation model,
    /// and throws ApplicationException when that model is missing or its settings are not of type
    /// T.
    /// </summary>
    protected T GetSettings()
    {
        if (CurrentProcess != null)
        {
            return CurrentProcess.GetSettings<T>();
        }

        if (NavigationModel is null) throw new ApplicationException("Navigation model is empty");
        if (NavigationModel.Settings is not T settings) throw new ApplicationException("Can't convert navigation model settings to typed model");

        return settings;
    }

    /// <summary>
    /// The navigation is posted to the UI thread, but Dispose runs straight away on the calling
    /// thread.
    /// </summary>
    private void NavigateBack()
    {
        PostInUIThread(() => __NavigationService.Navigate(ProcessType.GetViewFromProcessType()));
        Dispose();
    }

    protected abstract ObservableCollection<SpeedGraphDevice> CreateSpeedGraph();

    private void OnUpdateGraphs(IProcessStatistics statistics, ProcessStatus status)
    {
        __GraphUpdater?.UpdateGraphs(statistics, status);
    }

    protected void AfterNavigated()
    {
        // The button stays disabled until StartCurrentProcess has resolved the process and called
        // SetResume. The start task is not awaited; its failures are caught and logged inside it.
        CanPauseResume = false;

        InitializeDataVisualization();
        Task.Run(StartCurrentProcess);
    }

    private void InitializeDataVisualization()
    {
        // GraphDevices must be assigned before SetDefaultValues, which iterates over it.
        GraphDevices = CreateSpeedGraph();
        __GraphUpdater = new SpeedGraphUpdater(GraphDevices);
        SetDefaultValues();
    }

    private void OnProcessChanged()
    {
        if (CurrentProcess == null) return;
        ProcessStatisticsViewModel.StartedAt = CurrentProcess.DateStart;
    }

    private void SetDefaultValues()
    {
        // Resets every displayed figure to zero so that nothing stale remains from earlier
        // content. Clearing __IsProgressShown makes the first new progress value snap into place.
        __IsProgressShown = false;

        ProcessStatisticsViewModel.Progress = 0;
        ProcessStatisticsViewModel.IsFinishing = false;
        ProcessStatisticsViewModel.ProcessedBytes = "0";
        ProcessStatisticsViewModel.Speed = 0;

        ProcessStatisticsViewModel.TimeLeft = "0";
        ProcessStatisticsViewModel.OverEstimateText = null;

        ProcessStatisticsViewModel.TimeSpent = "0";
        ProcessStatisticsViewModel.ShowsElapsed = false;

        ProcessStatisticsViewModel.RangeStart = 0;
        ProcessStatisticsViewModel.RangeEnd = 0;
        ProcessStatisticsViewModel.SourceBadSectorsCount = 0;
        ProcessStatisticsViewModel.TargetBadSectorsCount = 0;

        foreach (var graphDevice in GraphDevices)
        {
            graphDevice.Clear();
        }
    }

    /// <summary>
    /// With force true (the default) the timestamp is zeroed so the throttled block runs.
    /// RefreshStatistics and the polling loop pass false and keep the 500 ms limit.
    /// </summary>
    private void DoUpdateStatistics(bool force = true)
    {
        if (force)
            __LastStatisticsUpdate = 0L;

        UpdateStatistics();
    }

    private void UpdateStatistics()
    {
        // All reading and writing happens inside the posted action, so CurrentProcess is read on
        // the UI thread. If there is no process, or it has no statistics or status, nothing
        // changes.
        PostInUIThread(() =>
        {
            var lastStatistics = CurrentProcess?.Statistics;
            var lastStatus = CurrentProcess?.Status;

            if (lastStatistics == null || lastStatus == null)
            {
                return;
            }

            var preprocessing = CurrentProcess!.Preprocessing;
            if (preprocessing is not null)
            {
                var type = preprocessing.PreprocessingType;
                // A phase with a signature title stays pending until it counts as completed. That
                // needs more than one second of phase time and, for phases after the main task,
                // IsMainTaskCompletionShown. Example: at 0.4 s the phase is pending and no label
                // is shown; at 1.2 s with completion shown, the label and value appear.
                var hasSignatureTitle = type.GetSignatureTitle() is not null;
                var phaseCompleted = HasPhaseLasted(preprocessing) &&
                                     (!type.IsAfterMainTask() || IsMainTaskCompletionShown);
                ProcessStatisticsViewModel.IsPreprocessingPending = hasSignatureTitle && !phaseCompleted;

                // Reading an archive shows its progress text immediately, with no one-second
                // delay.
                if (preprocessing.PreprocessingType == PreprocessingType.ReadingArchive)
                {
                    ProcessStatisticsViewModel.PreProcessingLabel = Str.Get(nameof(StringConstants.ReadingArchiveFile));
                    ProcessStatisticsViewModel.IsPreProcessingLoaderShown = false;
                    ProcessStatisticsViewModel.PreProcessingValue = preprocessing.ProgressText;
                }
                else if (preprocessing.PreprocessingType.GetSignatureTitle() is { } signatureTitle)
                {
                    ProcessStatisticsViewModel.PreProcessingLabel = phaseCompleted ? signatureTitle : null;
                    ProcessStatisticsViewModel.IsPreProcessingLoaderShown = false;
                    ProcessStatisticsViewModel.PreProcessingValue = phaseCompleted ? preprocessing.ProgressText : null;
                }
                else if (preprocessing.PreprocessingType == PreprocessingType.Formatting || __HasFormattingStarted)
                {
                    __HasFormattingStarted = true;
                    __HasFormattingLasted |= preprocessing.PreprocessingType == PreprocessingType.Formatting && HasPhaseLasted(preprocessing);
                    __IsFormattingTitleShown |= __HasFormattingLasted && IsMainTaskCompletionShown;

                    // The formatting title comes from the target file system stored in the
                    // process's EraseSettings.
                    var formattingSignatureTitle = CurrentProcess.GetSettings<EraseSettings>().FileSystemAfterErase.GetFormattingTitle();

                    ProcessStatisticsViewModel.IsPreprocessingPending = !__IsFormattingTitleShown;
                    ProcessStatisticsViewModel.PreProcessingLabel = __IsFormattingTitleShown ? formattingSignatureTitle : null;
                    ProcessStatisticsViewModel.IsPreProcessingLoaderShown = __IsFormattingTitleShown;
                    ProcessStatisticsViewModel.PreProcessingValue = null;
                }
                else
                {
                    ProcessStatisticsViewModel.PreProcessingLabel = null;
                    ProcessStatisticsViewModel.IsPreProcessingLoaderShown = false;
                    ProcessStatisticsViewModel.PreProcessingValue = null;
                }
            }

            // IsFinishing is set here and cleared only by SetDefaultValues. It is triggered by a
            // post-main-task phase or by known progress of 100 or more.
            if ((preprocessing is not null && preprocessing.PreprocessingType.IsAfterMainTask()) || lastStatistics.IsProgressKnown && lastStatistics.Progress >= 100)
            {
                ProcessStatisticsViewModel.IsFinishing = true;
            }

            // For a process loaded as finished, IsProgressKnown keeps its current value.
            if (CurrentProcess is not FinishedProcess<T>)
            {
                ProcessStatisticsViewModel.IsProgressKnown = lastStatistics.IsProgressKnown;
            }

            ProcessStatisticsViewModel.IsIndeterminate = CurrentProcess.IsMainTaskIndeterminate();
            // Preparing means the status is Starting or Running while the main task has not begun.
            ProcessStatisticsViewModel.IsPreparing = (lastStatus is ProcessStatus.Starting || lastStatus is ProcessStatus.Running) && !CurrentProcess.IsMainTaskRunning;

            if (Stopwatch.GetElapsedTime(__LastStatisticsUpdate) > __StatisticsUpdateInterval)
            {
                Precision precision = Precision.Stats;
                
                ProcessStatisticsViewModel.ProcessedBytes = SizeHelper.ByteSizeToString(lastStatistics.ProcessedBytes, precision);
                // The compressed size is shown in parentheses only for compressed backups. This
                // relies on the process having a Target.
                ProcessStatisticsViewModel.CompressedBytes = ProcessStatisticsViewModel.IsBackupCompressed
                    ? "(" + SizeHelper.ByteSizeToString(CurrentProcess.Target!.CompressedSize, precision) + ")"
                    : "";
                ProcessStatisticsViewModel.Speed = lastStatistics.ProcessSpeed;

                // ShowsElapsed latches to true the first time progress is unknown, provided the
                // subclass allows elapsed time while running.
                if (!lastStatistics.IsProgressKnown && ShowsElapsedWhileRunning)
                {
                    ProcessStatisticsViewModel.ShowsElapsed = true;
                }

                if (ProcessStatisticsViewModel.ShowsElapsed)
                {
                    ProcessStatisticsViewModel.TimeSpent = "" + CurrentProcess.TimeElapsed;
                }

                // Time left is shown only when progress is known and, if the subclass requires an
                // estimate, TimeLeft is positive. When progress is unknown, TimeLeft is set to the
                // string "-1".
                ProcessStatisticsViewModel.ShowsTimeLeft =
                    lastStatistics.IsProgressKnown && (!RequiresTimeLeftEstimate || lastStatistics.TimeLeft > 0);
                ProcessStatisticsViewModel.TimeLeft =
                    !lastStatistics.IsProgressKnown ? "" + -1 : "" + lastStatistics.TimeLeft;
                // The over-estimate text appears only for subclasses that require an estimate, and
                // only when the statistics flag the estimate as exceeded.
                ProcessStatisticsViewModel.OverEstimateText = (RequiresTimeLeftEstimate && lastStatistics.IsOverEstimate)
                    ? Str.Get(nameof(StringConstants.Stats_Time_Left_Over), __TimeConverter.Convert(lastStatistics.EstimatedTime, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture))
                    : null;

                // IsProgressSnapping is raised only around the first Progress assignment after the
                // defaults are reset, then lowered again.
                ProcessStatisticsViewModel.IsProgressSnapping = !__IsProgressShown;
                ProcessStatisticsViewModel.Progress = lastStatistics.Progress;
                ProcessStatisticsViewModel.IsProgressSnapping = false;
                __IsProgressShown = true;

                // A pass label appears only for multi-pass processes, for example "pass 2 of 3"
                // when CurrentPass is 2 and PassCount is 3.
                ProcessStatisticsViewModel.PassLabel = (lastStatistics.PassCount > 1)
                    ? Str.Get("Stats_PassProgress", lastStatistics.CurrentPass, lastStatistics.PassCount)
                    : null;

                // The old status is compared before it is overwritten, so the button is hidden at
                // the moment the status changes from running to not running.
                if (ProcessStatisticsViewModel.ProcessStatus.IsRunning() && !lastStatus.Value.IsRunning()) IsPauseResumeInvisible = true;
                ProcessStatisticsViewModel.ProcessStatus = lastStatus.Value;

                __LastStatisticsUpdate = Stopwatch.GetTimestamp();
            }

            // The range is inclusive. For example, a start of 1000 and a count of 500 give
            // RangeEnd 1499. Each graph device reloads its state at the absolute position start
            // plus processed bytes.
            if (__IsFirstStatisticsUpdate && lastStatistics.ProcessBytesCount > 0)
            {
                GraphDevices.Clear();
                GraphDevices.AddRange(CreateSpeedGraph());
                __IsFirstStatisticsUpdate = false;
                __RenderedPass = lastStatistics.CurrentPass;

                ProcessStatisticsViewModel.RangeStart = lastStatistics.ProcessStartFrom;
                ProcessStatisticsViewModel.RangeEnd = lastStatistics.ProcessStartFrom + lastStatistics.ProcessBytesCount - 1;
                
                foreach (var graphDevice in GraphDevices)
                {
                    graphDevice.LoadGraphState(lastStatistics.ProcessStartFrom + lastStatistics.ProcessedBytes);
                    graphDevice.RefreshGraphLimits();
                }
            }
            else if (lastStatistics.CurrentPass != __RenderedPass && lastStatistics.ProcessBytesCount > 0)
            {
                __RenderedPass = lastStatistics.CurrentPass;

                foreach (var graphDevice in GraphDevices)
                {
                    graphDevice.Clear();
                    graphDevice.LoadGraphState(lastStatistics.ProcessStartFrom + lastStatistics.ProcessedBytes);
                }
            }

            // The graphs and bad-sector counts update on every call, outside the 500 ms throttle.
            OnUpdateGraphs(lastStatistics, lastStatus.Value);
            UpdateStatisticErrors();
        });
    }
    private void FillProcessStats(ProcessResult processResult)
    {
        // First a forced refresh of the live-style figures, then the final values from the result
        // overwrite status, time, end date, messages and the erase check. For imaging results the
        // hash is shown in lowercase.
        DoUpdateStatistics();

        ProcessStatisticsViewModel.ProcessStatus = processResult.Status;
        ProcessStatisticsViewModel.TimeSpent = "" + processResult.TimeElapsed;
        ProcessStatisticsViewModel.EndedAt = processResult.DateEnd;
        ProcessStatisticsViewModel.InfoMessage = processResult.InfoMessage;
        ProcessStatisticsViewModel.FailureReason = processResult.ErrorMessage;
        ProcessStatisticsViewModel.EraseCheck = processResult.EraseCheck?.Copy();

        UpdateStatisticErrors();

        if (processResult is ImagingResult castResult)
        {
            ProcessStatisticsViewModel.Hash = castResult.HashResult.Hash.ToLower();
        }
    }
    private void OnProcessFinish(ProcessResult? processResult)
    {
        // The disposable is captured before the posted action sets CurrentProcess to null, so the
        // finished process can still be disposed afterwards.
        var disposable = CurrentProcess as IDisposable;

        // Marking the navigation model as finished is what lets a later start or resume load this
        // result from the DB.
        NavigationModel!.OpenAsFinished(processResult?.Status);
        PostInUIThread(() =>
                       {
                           // The switch is hidden before the graph mode is forced to FullScreen,
                           // so OnSpeedGraphModeChanged does not save that mode as the user's
                           // choice.
                           IsSwitchModeVisible = false;
                           IsSpeedGraphAnimationEnabled = false;
                           SpeedGraphMode = SpeedGraphMode.FullScreen;

                           FillProcessStats(processResult!);
                           CurrentProcess = null;
                           IsReadWriteErrorHelpVisible = processResult?.Status is ProcessStatus.Failed;
                           TryShowCompletedBanner(processResult!);
                       });

        if (disposable == null) return;

        disposable.Dispose();
    }
    private IProcess CreateProcess(IClient client, ProcessType processType)
    {
        var settings = GetSettings();
            
        // The factory receives the settings from GetSettings, the process type and the client,
        // which is this view model when called from GetProcess.
        var parameters = new ProcessFactoryParams<T>
        {
            ProcessType = processType,
            ProcessSettings = settings,
            Client = client
        };

        return __ResolveProcessService.ResolveNewProcess(parameters);
    }
    /// <summary>
    /// There are three cases: opened as finished loads the stored process from the DB; a known
    /// running id reattaches to the process in progress; otherwise a new process is created.
    /// </summary>
    private IProcess? GetProcess()
    {
        if (NavigationModel!.IsOpenedAsFinished)
        {
            return __ResolveProcessService.ResolveFromDB<T>(NavigationModel.RunningProcessId);
        }

        if (NavigationModel.RunningProcessId is not null)
        {
            return __ResolveProcessService.ResolveInProgress(NavigationModel.RunningProcessId);
        }

        return CreateProcess(this, ProcessType);
    }

    private async Task StartCurrentProcess()
    {
        if (__IsStartingOrResuming)
        {
            return;
        }

        __IsStartingOrResuming = true;

        try
        {
            IsReadWriteErrorHelpVisible = false;
            // If no process can be resolved, the warning is logged and the view navigates back and
            // disposes itself.
            CurrentProcess = GetProcess();

            if (CurrentProcess == null)
            {
                __Logger.LogWarning($"Can't create {ProcessType} process");
                NavigateBack();
                return;
            }

            // Only backup processes can be compressed, and that flag controls whether
            // UpdateStatistics shows the compressed size.
            if (CurrentProcess.Type == ProcessType.Backup)
            {
                var backupSettings = CurrentProcess.GetSettings<BackupSettings>();
                ProcessStatisticsViewModel.IsBackupCompressed = backupSettings.BackupTargetFilesSettings.IsCompressed();
            }
            else
            {
                ProcessStatisticsViewModel.IsBackupCompressed = false;
            }

            UpdateViewAfterSetupProcess();

            // While formatting is in progress the button is left disabled, and the polling loop
            // switches it into the formatting state later.
            if (!IsFormattingInProgress())
            {
                PostInUIThread(() => SetResume(true));
            }

            if (NavigationModel!.IsOpenedAsFinished)
            {
                SpeedGraphMode = SpeedGraphMode.FullScreen;
                // For a process opened as finished, the result of its inner task supplies the
                // final figures.
                ProcessResult processResult = CurrentProcess.InnerTask.Result!;
                FillProcessStats(processResult);
                PostInUIThread(() =>
                {
                    // The button shows Resume unless the process completed or the subclass refuses
                    // to resume this status, in which case it is disabled.
                    if (CurrentProcess.IsCompleted || !CanResumeFinished(processResult.Status))
                    {
                        CanPauseResume = false;
                    }
                    else
                    {
                        SetResume(false);
                    }

                    IsReadWriteErrorHelpVisible = processResult?.Status is ProcessStatus.Failed;

                    // Resetting these flags makes the first statistics after a resume rebuild the
                    // graphs from scratch.
                    __IsFirstStatisticsUpdate = true;
                    __RenderedPass = 0;
                });
            }
            else
            {
                IsSwitchModeVisible = true;
                IsSpeedGraphAnimationEnabled = true;

                SetSpeedGraphModeFromDB();

                await RunProcess();
            }

        }
        catch (Exception ex)
        {
            __Logger.LogWarning($"Can't start process. Error => {ex}");
        }
        finally
        {
            __IsStartingOrResuming = false;
        }
    }

    /// <summary>
    /// Open view with results of finished process and resume the process immediately.
    /// </summary>
    private async Task OpenAndResumeFinishedProcess()
    {
        // When CurrentProcess is null the navigation model is already marked finished, so this
        // call reloads the result from the DB before the resume.
        await StartCurrentProcess();

        if (NavigationModel!.IsOpenedAsFinished && CurrentProcess is FinishedProcess<T>)
        {
            await ResumeFinishedProcess();
        }
    }

    private async Task ResumeFinishedProcess()
    {
        if (__IsStartingOrResuming)
        {
            return;
        }

        __IsStartingOrResuming = true;

        try
        {
            // If unmounting the resumed target is cancelled or fails, the button goes back to
            // Resume and nothing else happens.
            var unmountResult = __UnmountService.UnmountResumedTarget(CurrentProcess!.Target?.NameId, this, ProcessType);
            if (unmountResult is UnmountResult.Cancelled or UnmountResult.Failed)
            {
                PostInUIThread(() => SetResume(false));
                return;
            }

            // Setup builds a new runnable process from the finished one using its stored settings.
            // A null return restores the Resume button.
            var newProcess = CurrentProcess!.Setup(this, CurrentProcess.GetSettings<T>());
            if (newProcess != null)
            {
                if (newProcess.Target is IMountable { IsMount: true } mountable)
                {
                    mountable.UnMount();

                    // If the target is still mounted after UnMount, the resume stops here after
                    // logging a warning, and the button state is left unchanged.
                    if (mountable.IsMount)
                    {
                        __Logger.LogWarning($"Can't unmount target device. Id => {newProcess.Target.NameId}");
                        return;
                    }
                }

                PostInUIThread(async () =>
                {
                    IsReadWriteErrorHelpVisible = false;
    
                    IsSwitchModeVisible = true;
                    IsSpeedGraphAnimationEnabled = true;

                    SetSpeedGraphModeFromDB();

                    // OpenAsRunning is called before the swap, so that IsOpenedAsFinished is false
                    // once the new process becomes current.
                    NavigationModel.OpenAsRunning();
                    CurrentProcess = newProcess;

                    // Waits on the UI thread until the new process reaches Start, or has finished
                    // and been cleared, before forcing the first statistics refresh.
                    while (CurrentProcess is { Status: not ProcessStatus.Running })
                    {
                        await Task.Delay(50);
                    }

                    DoUpdateStatistics();
                });

                // RunProcess needs CurrentProcess, which is assigned inside the posted UI action,
                // so this waits until it holds the new process, not the finished one.
                while (CurrentProcess != newProcess)
                {
                    await Task.Delay(50);
                }

                await RunProcess();
            }
            else
            {
                PostInUIThread(() => SetResume(false));
            }
    
        }
        catch (Exception ex)
        {
            __Logger.LogWarning($"Can't start process. Error => {ex}");
        }
        finally
        {
            __IsStartingOrResuming = false;
        }
    }

    /// <summary>
    /// Sets the client, starts the UI polling loop, then awaits the result from the process service
    /// and passes it to OnProcessFinish.
    /// </summary>
    private async Task RunProcess()
    {
        if (!IsFormattingInProgress())
        {
            PostInUIThread(() => SetResume(true));
        }

        CurrentProcess!.SetClient(this);

        PostInUIThread(async () =>
        {
            // Storing the id lets a reopened view reattach through ResolveInProgress instead of
            // starting a new process.
            NavigationModel!.RunningProcessId = CurrentProcess.Id;

            while (!__StopPolling)
            {
                if (CurrentProcess?.Status == ProcessStatus.Running)
                {
                    // Refreshes only while the status is Running, and uses the throttled path.
                    DoUpdateStatistics(false);
                }

                if (IsFormattingInProgress())
                {
                    if (!IsFormatting)
                    {
                        // SetResume clears IsFormatting, so it must run before IsFormatting is set
                        // to true. In the reverse order the command would stay enabled during
                        // formatting.
                        SetResume(true);
                        IsFormatting = true;
                        ActionButtonToolTip = Str.Get(nameof(StringConstants.EraseProgress_FormattingPauseHint));
                    }

                    await Task.Delay(500);
                    continue;
                }
                
                // Phases with signature titles are polled every 500 ms; everything else is polled
                // every 100 ms.
                if (CurrentProcess?.Preprocessing?.PreprocessingType.GetSignatureTitle() != null)
                {
                    await Task.Delay(500);
                }
                else
                {
                    await Task.Delay(100);
                }
            }
        });

        var processResult = await __ProcessService.GetRunningOrStart(CurrentProcess);
        OnProcessFinish(processResult);

        // A Failed or Stopped result that the subclass allows to resume gets the Resume button.
        // Every other result disables it.
        if (processResult is {Status: ProcessStatus.Failed or ProcessStatus.Stopped} && CanResumeFinished(processResult.Status))
        {
            PostInUIThread(() => SetResume(false));
        }
        else
        {
            PostInUIThread(() => CanPauseResume = false);
        }
    }

    private static bool HasPhaseLasted(IPreprocessing preprocessing)
    {
        // The comparison is strict, so a phase of exactly one second has not yet lasted.
        return preprocessing.PhaseElapsed > __PhaseTitleDelay;
    }

    /// <summary>
    /// Subclasses return false to keep post-main-task phases pending and their titles hidden.
    /// </summary>
    protected virtual bool IsMainTaskCompletionShown => true;

    protected void RefreshStatistics()
    {
        DoUpdateStatistics(false);
    }

    /// <summary>
    /// Both modes enable and show the button and clear IsFormatting. Pause mode uses the
    /// overridable text and tooltip; resume mode uses the Resume text with no tooltip.
    /// </summary>
    private void SetResume(bool isPause)
    {
        CanPauseResume = true;
        IsFormatting = false;
        IsPauseResumeInvisible = false;

        if (isPause)
        {
            ActionButtonContent = PauseButtonText;
            ActionButtonToolTip = PauseButtonToolTip;
        }
        else
        {
            ActionButtonContent = Str.Get(nameof(StringConstants.Resume));
            ActionButtonToolTip = null;
        }
    }

    /// <summary>
    /// Called in StartCurrentProcess after the process is resolved and its compression flag is set,
    /// before the button state is chosen.
    /// </summary>
    protected virtual void UpdateViewAfterSetupProcess()
    {
    }

    protected virtual string PauseButtonText => Str.Get(nameof(StringConstants.Pause));

    protected virtual string? PauseButtonToolTip => null;

    protected virtual bool IsPauseAllowed => true;

    protected virtual bool CanResumeFinished(ProcessStatus status) => true;

    protected virtual bool RequiresTimeLeftEstimate => false;

    protected virtual bool ShowsElapsedWhileRunning => true;

    /// <summary>
    /// The command needs all three conditions: CanPauseResume, pause allowed by the subclass, and
    /// no formatting in progress.
    /// </summary>
    private bool CanPauseResumeProcess() =>
        CanPauseResume && IsPauseAllowed && !IsFormatting;

    /// <summary>
    /// Subclasses can ask the user first; returning false cancels the pause.
    /// </summary>
    protected virtual Task<bool> ConfirmPause() => Task.FromResult(true);
    
    #region Commands

    [RelayCommand(CanExecute = nameof(CanPauseResumeProcess))]
    private async Task PauseResumeProcess()
    {
        // A null process means the result was cleared after finishing, so it is reopened and
        // resumed. A finished process is resumed directly. Both of these runs are started without
        // being awaited.
        if (CurrentProcess == null)
        {
            Task.Run(OpenAndResumeFinishedProcess);
        }
        else if (NavigationModel!.IsOpenedAsFinished && CurrentProcess is FinishedProcess<T>)
        {
            Task.Run(ResumeFinishedProcess);
        }
        else
        {
            var confirmed = await ConfirmPause();

            // Formatting is checked again after confirmation, because it may have started while
            // the user was answering.
            if (!confirmed || IsFormattingInProgress())
            {
                return;
            }

            await Task.Run(PauseAction);
        }
    }

    private async Task PauseAction()
    {
        // The process is captured locally, so a concurrent OnProcessFinish setting the property to
        // null does not affect this sequence.
        var process = CurrentProcess;

        if (process == null || process.IsCompleted)
        {
            __Logger.LogInformation($"Can't stop empty or already finished process.");
            return;
        }

        process.Pause();
        PostInUIThread(() => __NavigationService.Navigate(ApplicationView.Dashboard));

        // Polling stops before Stop is called. The method then waits in 100 ms steps for
        // completion before detaching the client.
        __StopPolling = true;

        process.Stop();
        __Logger.LogInformation($"{ProcessType} process was stopped. Id => {process.Id}");

        while (!process.IsCompleted)
        {
            await Task.Delay(100);
        }

        process.UnsetClient();
    }

    partial void OnSpeedGraphModeChanged(SpeedGraphMode value)
    {
        // The choice is saved only while the user can see the switch, so modes set by code while
        // it is hidden are not written to the settings.
        if (!IsSwitchModeVisible) return;

        var appSettings = __AppSettingsRepository.FindLastOrCreate();
        appSettings.IsSpeedGraphZoomMode = value == SpeedGraphMode.ZoomScreen;
        __AppSettingsRepository.Update(appSettings);
    }

    #endregion

    #region ReadWriteErrors

    [ObservableProperty]
    public partial string ProcessCompletedPanelText { get; set; }
    
    [ObservableProperty]
    public partial ProcessCompletedBannerViewModel ProcessCompletedBanner { get; set; } = new();

    [ObservableProperty]
    public partial bool IsReadWriteErrorHelpVisible { get; set; }

    [RelayCommand]
    private async Task OpenReadWriteErrorHelp()
    {
        // Inside WinPE the help text is shown in a dialog instead of opening a browser.
        if (__WinPEService.IsRunningInWinPE())
        {
            await __DialogService.ShowInformation(Str.Get(nameof(StringConstants.ProcessInProgress_ReadWriteErrorHelp)),
                Str.Get(nameof(StringConstants.WinPE_ReadWriteErrorHelp)) + Environment.NewLine + "support.example/errors",
                Avalonia.Media.TextAlignment.Center);
            return;
        }

        // Shell execute lets the system open the help page in the default handler.
        Process.Start(new ProcessStartInfo
        {
            FileName = "https://support.example/troubleshooting-disk-read-write-errors/?ref=desktop_app",
            UseShellExecute = true
        });
    }
    
    #endregion

    protected override void Dispose(bool disposing)
    {
        // The base class is disposed first. Polling stops and the client is detached only when a
        // process exists, and the graphs are cleared in every case.
        base.Dispose(disposing);

        var process = CurrentProcess;
        if (process is not null)
        {
            __StopPolling = true;
            process.UnsetClient();
        }

        GraphDevices.Clear();
    }

    /// <summary>
    /// Each IClient member forwards unchanged to the injected client.
    /// </summary>
    public UserAnswer Request(UserRequestModel request) => __Client.Request(request);

    public void Notify(NotifyRequest request) => __Client.Notify(request);

    public void Message(MessageType type, string message) => __Client.Message(type, message);

    public string RequestInput(string prompt, bool secure) => __Client.RequestInput(prompt, secure);

    public void Loading(LoadingParameter<T> parameter) => __Client.Loading<T>(parameter);

    private void SetSpeedGraphModeFromDB()
    {
        // The assignment triggers OnSpeedGraphModeChanged, which writes the same value back when
        // the switch is visible.
        SpeedGraphMode = (__AppSettingsRepository.FindLastOrCreate().IsSpeedGraphZoomMode)
            ? SpeedGraphMode.ZoomScreen
            : SpeedGraphMode.FullScreen;
    }

    private void UpdateStatisticErrors()
    {
        // A finished process supplies its stored counts; a live one is counted through the bad
        // block service.
        if (CurrentProcess is FinishedProcess<T> finishedProcess)
        {
            ProcessStatisticsViewModel.SourceBadSectorsCount = finishedProcess.SourceBadSectorsCount;
            ProcessStatisticsViewModel.TargetBadSectorsCount = finishedProcess.TargetBadSectorsCount;
        }
        else
        {
            ProcessStatisticsViewModel.SourceBadSectorsCount = CountBadSectors(CurrentProcess?.Source?.NameId);
            ProcessStatisticsViewModel.TargetBadSectorsCount = CountBadSectors(CurrentProcess?.Target?.NameId);
        }
    }

    private long CountBadSectors(NameId? nameId)
    {
        // Only DeviceId name ids are counted; any other id, or null, gives 0.
        return nameId is DeviceId deviceId
            ? __BadBlockService.GetBadSectors(deviceId).Count
            : 0;
    }

    private bool IsFormattingInProgress()
    {
        // Formatting is detected only from the current preprocessing type, so it is false when
        // there is no process or no preprocessing.
        return CurrentProcess?.Preprocessing?.PreprocessingType == PreprocessingType.Formatting;
    }

    private void TryShowCompletedBanner(ProcessResult processResult)
    {
        // The banner text is set only when the user is still on this process type's in-progress
        // view and the result is Success.
        if (__NavigationService.CurrentView == ProcessType.GetViewInProgressFromProcessType() && 
            processResult.Status == ProcessStatus.Success)
        {
            ProcessCompletedBanner.Text = Str.Get(nameof(StringConstants.ProcessInProgress_CompletedSuccessfully),  Str.Get(ProcessType.ToString()));
        }    
    }
}
