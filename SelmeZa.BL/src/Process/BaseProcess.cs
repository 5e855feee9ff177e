using Microsoft.Extensions.Logging;
using SelmeZa.BL.Settings;
using SelmeZa.BL.Settings.Telemetry;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Interfaces.Snapshots;
using SelmeZa.Common.Models.Telemetry;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.BadBlock;
using SelmeZa.Domain.Entities.DB;
using SelmeZa.Domain.Entities.DB.Snapshots;
using SelmeZa.Domain.Entities.Imaging;
using SelmeZa.Domain.Entities.UserInteraction;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SelmeZa.BL.Process;

/// <summary>
/// Base class for all process implementations with common functionality.
/// </summary>
public abstract class BaseProcess<T> : IProcess
    where T : class, IBaseSettings
{
    private const int AUTO_SAVER_DELAY = 20000; // 20 sec

    private readonly CancellationTokenSource __CancellationTokenSource = new();

    // The drives of the current run — resolved once at the run's start so the
    // "before" and "after" snapshots of one run cover the same drives.
    private IReadOnlyList<DeviceId> __SnapshotDrives = Array.Empty<DeviceId>();

    private readonly IClientResolver __ClientResolver;
    private readonly IRunningProcessesService __RunningProcessesService;
    private readonly DBProcessContext __DBProcessContext;
    private readonly ISpeedStatisticsSerializer __SpeedStatisticsSerializer;
    private readonly IBadBlockService __BadBlockService;
    private readonly IDriveSnapshotService __DriveSnapshotService;

    // Identifies the current run in its drive snapshots
    private Guid __RunId;

    private string __ErrorMessage;

    private ProcessClock __Clock;

    /// <summary>
    /// Validator for process settings.
    /// </summary>
    protected readonly ProcessSettingsValidator __ProcessSettingsValidator;

    /// <summary>
    /// Service for aligning process parameters with device sector sizes and segment sizes.
    /// </summary>
    protected readonly AlignmentService __AlignmentService;

    /// <summary>
    /// Logger instance.
    /// </summary>
    protected readonly ILogger<BaseProcess<T>> __Logger;

    private readonly ProcessOperationTelemetry __OperationTelemetryFactory;
    private readonly ISettingsSerializer __SettingsSerializer;

    /// <summary>
    /// The preprocessing performed before the main task of the process.
    /// </summary>
    protected readonly Preprocessing __Preprocessing;
    private readonly TimeSpan __PreprocessingPollInterval;

    /// <summary>
    /// The type of this process.
    /// </summary>
    public abstract ProcessType Type { get; }

    /// <inheritdoc />
    protected abstract Task<ProcessResult> RunInternal(CancellationToken token);

    /// <summary>
    /// Sets up the target data source.
    /// </summary>
    public abstract IDataSource<NameId> SetTarget();

    /// <summary>
    /// Sets up the source data source.
    /// </summary>
    public abstract IDataSource<NameId> SetSource();

    /// <summary>
    /// Service for obtaining information about system devices.
    /// </summary>
    protected IDeviceService DeviceService { get; }

    /// <summary>
    /// The client for user interaction.
    /// </summary>
    protected IClient Client { get; set; }

    /// <summary>
    /// Number of bytes processed.
    /// </summary>
    protected long ProcessedBytes { get; set; }

    /// <summary>
    /// The current process entity in the database.
    /// </summary>
    protected ProcessEntity CurrentProcessEntity => __DBProcessContext.CurrentProcessEntity;

    /// <inheritdoc />
    public ProcessStatus Status { get; private set; }

    /// <inheritdoc />
    public long DateStart { get; private set; }

    /// <inheritdoc />
    public long TimeElapsed => __Clock?.TotalSeconds ?? CurrentProcessEntity?.TimeElapsed ?? 0;

    /// <inheritdoc />
    public IDataSource<NameId> Target { get; private set; }

    /// <inheritdoc />
    public IDataSource<NameId> Source { get; private set; }

    /// <inheritdoc />
    public Task<ProcessResult> InnerTask { get; private set; }

    /// <inheritdoc />
    public bool IsCompleted => Status is
        ProcessStatus.Success or
        ProcessStatus.Failed or
        ProcessStatus.Paused or
        ProcessStatus.Stopped or
        ProcessStatus.Aborted;

    /// <inheritdoc />
    public IProcessStatistics Statistics { get; init; }

    /// <inheritdoc />
    public Guid Id => CurrentProcessEntity?.Id
                      ?? throw new ApplicationException(Str.Get("CantGetIdFromAnEmptyProcess"));

    /// <inheritdoc />
    public ProcessMetrics AvailableMetrics => Settings.GetAvailableMetrics();

    /// <inheritdoc />
    public virtual void Dispose()
    {
        Stop();
        __CancellationTokenSource.Dispose();
    }

    /// <summary>
    /// The process settings.
    /// </summary>
    protected T Settings { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether the process entity has been set.
    /// </summary>
    protected bool IsProcessEntitySet { get; set; }

    /// <summary>
    /// Gets the source and target settings from the process settings.
    /// </summary>
    protected SourceTargetSettings SourceTargetSettings => ((IWithSourceTargetSettings)Settings)?.SourceTargetSettings;

    /// <inheritdoc />
    public RangeSettings RangeSettings => Settings.RangeSettings;

    /// <inheritdoc />
    public IPreprocessing Preprocessing => __Preprocessing;

    /// <summary>
    /// True once the process' main task itself has begun — i.e. the Preprocessing that
    /// precedes it (a drive erase, or drive-yielding steps in the same span) is over.
    /// </summary>
    public bool IsMainTaskRunning { get; private set; }

    #region Constructor and properties

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseProcess{T}"/> class.
    /// </summary>
    /// <param name="logger">Logger instance.</param>
    /// <param name="baseProcessParam">Base process parameter.</param>
    protected BaseProcess(
        ILogger<BaseProcess<T>> logger,
        BaseProcessParam baseProcessParam,
        ProcessOperationTelemetry operationTelemetryFactory)
    {
        __Logger = logger;
        __OperationTelemetryFactory = operationTelemetryFactory;
        __ClientResolver = baseProcessParam.ClientResolver;
        __RunningProcessesService = baseProcessParam.RunningProcessesService;
        DeviceService = baseProcessParam.DeviceService;
        __DBProcessContext = baseProcessParam.DBProcessContext;
        Statistics = baseProcessParam.Statistics;
        __ProcessSettingsValidator = baseProcessParam.ProcessSettingsValidator;
        __AlignmentService = baseProcessParam.AlignmentService;
        __SpeedStatisticsSerializer = baseProcessParam.SpeedStatisticsSerializer;
        __SettingsSerializer = baseProcessParam.SettingsSerializer;
        __BadBlockService = baseProcessParam.BadBlockService;
        __DriveSnapshotService = baseProcessParam.DriveSnapshotService;
        __PreprocessingPollInterval = baseProcessParam.EraseStepTimings.PreprocessingPollInterval;

        Status = ProcessStatus.Starting;

        __Preprocessing = SelmeZa.BL.Process.Preprocessing.Empty();
        // Keeps the clock's preprocessing flag in step with every change of preprocessing type.
        // The null check covers changes that happen before Run creates the clock.
        __Preprocessing.PreprocessingTypeChanged += type =>
            __Clock?.SetPreprocessing(type != PreprocessingType.None);
    }

    #endregion

    #region Public API

    /// <inheritdoc />
    public IProcess Setup(IClient client, object processSettings)
    {
        try
        {
            Settings = processSettings as T;
            Client = client;

            // Runs before the database lookup that may ask the user to resume, so a bad setting
            // fails without any prompt.
            if (!RunPreValidation(client))
            {
                return CancelSetup();
            }

            // Skipped when a caller already set the entity through SetProcessEntity. Otherwise a
            // stored session is found or asked about, or a new entity is created.
            if (!IsProcessEntitySet)
            {
                var parameters = GetProcessEntity(SourceTargetSettings);
                // SetProcessEntity replaces Settings with the stored copy, so a resumed session
                // runs with the settings it was saved with.
                if (!SetProcessEntity(parameters))
                {
                    __Logger.LogInformation("Can't create a new process.");
                    return null;
                }
            }

            Source = SetSource();
            Target = SetTarget();
            // Telemetry gets the drives before the locks and validation, so a setup failure after
            // this point is reported with them.
            __OperationTelemetryFactory.SetDrives(Source, Target);

            (Source as IDevice)?.Lock();
            (Target as IDevice)?.Lock();

            // Runs after Source is set, because it may fill a zero byte count from the source
            // size.
            if (!RunValidation(client))
            {
                return CancelSetup();
            }

            // Has to come after the process entity is set. Bad sectors found in earlier sessions
            // are handed back to the bad block service before the run.
            RestoreBadSectorsInformation(CurrentProcessEntity);

            // Writes back settings that validation may have changed, such as a filled-in byte
            // count.
            __DBProcessContext.UpdateProcessSettings(CurrentProcessEntity, Settings);
        }
        catch (Exception e)
        {
            __Logger.LogWarning("Can't run process. Error => {Exception}", e);
            // Mounting is not allowed when setup fails. The devices locked above are released when
            // they are disposed.
            FreeResources(false);

            string msg = e switch
            {
                FileNotFoundException      fnf      => Str.Get("FileNotFound", fnf.Message),
                FileExistException         fex      => Str.Get("FileExists", fex.Message),
                FileIsNotZipException      fizex    => Str.Get("FileIsNotZip", fizex.Message),
                DeviceNotFoundException    dnf      => dnf.Message,
                ZipCorruptedException      _        => Str.Get("ZipFileCorruptedReadError"),
                ZstdCorruptedException     _        => Str.Get("ZstdFileCorruptedReadError"),
                _                                   => e.Message
            };
            var errorMessage = msg;

            client.Message(MessageType.Error, errorMessage);
            __OperationTelemetryFactory.OnSetupFailed($"{errorMessage}; ST=> {e.StackTrace}");

            return null;
        }

        return this;
    }

    /// <inheritdoc />
    public TU GetSettings<TU>() where TU : class => Settings as TU;

    private IProcess CancelSetup()
    {
        // Deletes the entity only when no bytes were processed, so a resumable session that
        // already has progress stays in the database.
        if (CurrentProcessEntity is not null && ProcessedBytes <= 0)
        {
            DeleteProcessEntity(CurrentProcessEntity.Id);

            __Logger.LogInformation("Removed not started process from DB. Id => {Id}", CurrentProcessEntity.Id);
        }

        FreeResources(false);
        return null;
    }

    private void FreeResources(bool allowMount)
    {
        if (allowMount)
        {
            TryMountDevices();
        }

        Source?.Dispose();
        DisposeTarget();
    }

    /// <summary>
    /// Dispose the target data source. Can be overridden.
    /// </summary>
    protected virtual void DisposeTarget() => Target?.Dispose();

    /// <inheritdoc />
    public async Task<ProcessResult> Run()
    {
        // Resumes the clock from the stored totals; when no processing time was ever saved, the
        // elapsed time stands in for it, so a first run starts both at the same value.
        var clock = new ProcessClock(CurrentProcessEntity.TimeElapsed,
            CurrentProcessEntity.ProcessingTime ?? CurrentProcessEntity.TimeElapsed);
        __Clock = clock;

        var autoSaver = new ProcessAutoSaver(Statistics, __DBProcessContext, clock,
            __CancellationTokenSource.Token, __Logger, Source, Target);
        try
        {
            // Read before Status is set to Running below; any status other than Starting, such
            // as Paused or Running left by an aborted run, counts as a resume.
            var isResuming = Status != ProcessStatus.Starting;

            if (Status == ProcessStatus.Paused)
            {
                RestoreSavedStatistics(CurrentProcessEntity);
            }

            // Taken before Status becomes Running, so the "before" snapshot shows the drives as
            // they were before this run touched them.
            await TakeBeforeSnapshots();

            Status = ProcessStatus.Running;

            clock.SetPreprocessing(__Preprocessing.PreprocessingType != PreprocessingType.None);
            clock.Start();

            SaveProcessStartTelemetry(isResuming);

            __RunningProcessesService.Register(this);
            // RunInternal is started without being awaited, so the loop below can watch the
            // preprocessing while the task runs.
            InnerTask = RunInternal(__CancellationTokenSource.Token);

            /*
             * Preprocessing (a drive erase, or drive-yielding steps in the same span) may be
             * running before the main task. Only when it is over does the main task count as
             * running and the auto saver start.
             */
            while (__Preprocessing.PreprocessingType.IsBeforeMainTask())
            {
                // Polls at the configured interval until the preprocessing says it is no longer
                // ahead of the main task; if it never moves on, Run waits here for good.
                await Task.Delay(__PreprocessingPollInterval);
            }

            IsMainTaskRunning = true;
            // Starts only after preprocessing is over, so the periodic save every 20 seconds
            // covers only the main task.
            autoSaver.StartTask(AUTO_SAVER_DELAY);
            var result = await InnerTask;
            await ProcessRunResult(result, autoSaver);

            return result;
        }
        catch (Exception e)
        {
            __Logger.LogError(e, "Process failed");
            var message = e.Message;
            if (e is ZipCorruptedException)
            {
                message = Str.Get("ZipFileCorruptedReadError");
            }
            if (e is ZstdCorruptedException)
            {
                message = Str.Get("ZstdFileCorruptedReadError");
            }
            var result = new ProcessResult
            {
                Status = ProcessStatus.Failed,
                ErrorMessage = message
            };
            // Failures run the same wrap-up as a normal result: the clock stops, resources are
            // freed, the result is saved, the "after" snapshots are taken and the process is
            // unregistered.
            await ProcessRunResult(result, autoSaver);

            // Kept to report the failure in telemetry.
            __ErrorMessage = message;

            return result;
        }
        finally
        {
            // Runs on success and on failure, and uses the Status that ProcessRunResult set from
            // the result. Pausing and unknown statuses send nothing.
            SaveProgressTelemetry(Status);
        }
    }

    /// <summary>
    /// Completes the process result before it is saved. Can be overridden.
    /// </summary>
    protected virtual void CompleteResult(ProcessResult result)
    {
    }

    private async Task ProcessRunResult(ProcessResult result, ProcessAutoSaver autoSaver)
    {
        // Stopped first, so no time is added while the wrap-up steps below run.
        __Clock.Stop();

        autoSaver.StopTask();

        // Only a process that never left Starting gets a status here. A cancel request makes it
        // Paused, otherwise it becomes Success. The last line of this method overwrites this
        // with the result's status.
        if (Status == ProcessStatus.Starting)
        {
            Status = __CancellationTokenSource.IsCancellationRequested
                ? ProcessStatus.Paused
                : ProcessStatus.Success;
        }

        // Mounting the target is allowed only when the run completed. A failed, stopped or paused
        // target is released without being mounted.
        FreeResources(result?.Status == ProcessStatus.Success);

        if (result is not null)
        {
            CompleteResult(result);

            // Pause marks the request and Stop cancels the run, whose steps report Stopped; such
            // a run ends Paused.
            if (Status == ProcessStatus.Pausing && result.Status == ProcessStatus.Stopped)
            {
                result.Status = ProcessStatus.Paused;
            }

            /*
             * Save result to the database.
             * */
            autoSaver.Save(result);

            /*
             * Update the time elapsed in the result.
             * */
            result.TimeElapsed = CurrentProcessEntity.TimeElapsed;

            // Stop the statistics only after the result has been saved.
            Statistics.Finish(CalculateAverageSpeed(CurrentProcessEntity));
        }
        else
        {
            __Logger.LogWarning("An empty process result wasn't saved.");
        }

        // Always taken, even when the result is null, and then recorded as Failed. It covers the
        // same drives as the "before" snapshot because __SnapshotDrives is not recomputed.
        await TakeAfterSnapshots(result?.Status ?? ProcessStatus.Failed);

        // The per-device task count goes up only when a run ends. A pause does not count, so a
        // paused and resumed session is counted once.
        if (result?.Status is ProcessStatus.Failed or ProcessStatus.Success or ProcessStatus.Stopped or ProcessStatus.Aborted)
        {
            __DBProcessContext.IncrementTaskInDevicesInfo(CurrentProcessEntity);
        }

        // A null result would throw here, after the snapshots were taken but before Unregister
        // runs.
        Status = result!.Status;
        __RunningProcessesService.Unregister(Id);
    }

    /// <summary>
    /// Whether this process takes drive snapshots in its "before" phase. Can be overridden.
    /// </summary>
    protected virtual bool TakesBeforeSnapshots => true;

    private Task TakeBeforeSnapshots()
    {
        // A new run id on every Run, including resumes, pairs the "before" and "after" snapshots
        // of this run while the process Id stays the same.
        __RunId = Guid.NewGuid();

        // The run's drives — real devices only.
        __SnapshotDrives = new[] { Source, Target }
            .OfType<IDevice>().Select(it => it.NameId)
            .Where(it => !it.IsEmulator)
            .Distinct()
            .ToList();

        // The drive list is built even when no "before" snapshot is taken, because the "after"
        // snapshot still uses it.
        if (!TakesBeforeSnapshots)
        {
            __Logger.LogInformation("Before snapshots of process {Id} are not taken", Id);
            return Task.CompletedTask;
        }

        return __DriveSnapshotService.TakeRunSnapshots(__SnapshotDrives,
            new DriveRunSnapshot(DriveSnapshotSource.Before, Id, Type, __RunId));
    }

    private Task TakeAfterSnapshots(ProcessStatus outcome) =>
        __DriveSnapshotService.TakeRunSnapshots(__SnapshotDrives,
            new DriveRunSnapshot(DriveSnapshotSource.After, Id, Type, __RunId, outcome));

    /// <inheritdoc />
    public void Pause()
    {
        // Only marks the request. A process that is not Running ignores it, and nothing here
        // cancels the token.
        if (Status == ProcessStatus.Running)
        {
            Status = ProcessStatus.Pausing;
        }
    }

    /// <inheritdoc />
    public void Stop()
    {
        try
        {
            // The only thing that cancels the running task. Dispose calls Stop and then disposes
            // the token source, so a later Stop hits the catch below.
            __CancellationTokenSource?.Cancel();
        }
        catch (ObjectDisposedException)
        {
            __Logger.LogDebug("CancellationTokenSource has already been disposed.");
        }
        finally
        {
            __Logger.LogInformation("Process stop. Id => {Id}. Result => {Status}", CurrentProcessEntity?.Id, Status);
        }
    }

    /// <inheritdoc />
    public void SetClient(IClient client)
    {
        Client = client;
    }

    /// <inheritdoc />
    public void UnsetClient()
    {
        Client = new NoneClient();
    }

    /// <summary>
    /// Determines whether a process with the settings of the last run can be resumed.
    /// </summary>
    protected virtual bool CanResumeLastSession(T lastSettings) => true;

    private ProcessEntity GetProcessEntity(SourceTargetSettings parameters)
    {
        var source = __DBProcessContext.GetOrCreateDeviceEntity(parameters?.SourceId);
        var target = __DBProcessContext.GetOrCreateDeviceEntity(parameters?.TargetId);

        var lastProcess = __DBProcessContext.FindLastProcessBySourceAndTarget(source?.Id, target?.Id, Type);

        if (lastProcess is null)
        {
            return AddNewProcess();
        }

        // Only a Paused or Stopped run, or one that ended while Running, can be resumed (a stop
        // that cannot resume is Aborted). Any other result, or settings that CanResumeLastSession
        // rejects, starts a new process.
        var lastResult = (ProcessStatus)lastProcess.Result;
        __Logger.LogInformation("Found previous process for the same source and target. Status => {Status}",
            lastResult);

        if (lastResult is not (ProcessStatus.Paused or ProcessStatus.Stopped or ProcessStatus.Running)
            || !CanResumeLastSession(__SettingsSerializer.Deserialize<T>(lastProcess.Settings)))
        {
            return AddNewProcess();
        }

        /*
         * The last session ended with Paused, Stopped or aborted (Running).
         * Ask a user if need to resume the last session or start a new one.
         * */
        return GetProcessEntityBasedOnUserDecision(lastProcess);
    }

    private ProcessEntity GetProcessEntityBasedOnUserDecision(ProcessEntity lastProcessEntity)
    {
        var askUserModel = new UserRequestModel
        {
            UserRequest = UserRequest.ContinueLastSession,
            ProcessType = Type
        };
        // Yes reuses the old entity, No makes a new one, and Cancel, None or any other answer
        // returns null, which makes Setup stop without a process.
        var userAnswer = Client.Request(askUserModel);
        switch (userAnswer)
        {
            case UserAnswer.Yes:
                Client.Notify(new NotifyRequest.SessionWasResumed());
                return lastProcessEntity;
            case UserAnswer.No:
                Client.Notify(new NotifyRequest.StartNewSession());
                return AddNewProcess();
            case UserAnswer.Cancel:
            case UserAnswer.None:
                Client.Notify(new NotifyRequest.SessionCancelled());
                return null;
            default:
                __Logger.LogInformation("Process interrupted by user decision");
                return null;
        }
    }

    private (DeviceEntity source, DeviceEntity target) ProcessSourceAndTarget()
    {
        UpdateSource();
        UpdateTarget();

        var source = __DBProcessContext.GetOrCreateDeviceEntity(SourceTargetSettings.SourceId);
        var target = __DBProcessContext.GetOrCreateDeviceEntity(SourceTargetSettings.TargetId);

        // An id that was given but could not be turned into a device entity is an error. A null id
        // is allowed and gives a null entity.
        if ((SourceTargetSettings.SourceId is not null && source is null)
            || (SourceTargetSettings.TargetId is not null && target is null))
        {
            throw new ApplicationException(Str.Get("CantUpdateSourceOrTargetData"));
        }

        return (source, target);
    }

    private void DeleteProcessEntity(Guid id)
    {
        __DBProcessContext.DeleteProcess(id);
    }

    private void TryMountDevices()
    {
        // Mounts only when the target supports it and the settings ask for it. A mount error is
        // logged and does not change the result.
        if (Target is IMountable mountableTarget
            && Settings is IWithMountSettings { MountTargetSettings.IsMountTarget: true })
        {
            try
            {
                MountDevice(mountableTarget);
            }
            catch (Exception e)
            {
                __Logger.LogError(e, "Error while mounting target device");
            }
        }
    }

    /// <summary>
    /// Mounts the specified device if possible.
    /// </summary>
    /// <param name="device">The device to mount.</param>
    protected void MountDevice(IMountable device)
    {
        if (device == null)
        {
            __Logger.LogInformation("Target device is not mountable.");
            return;
        }

        device.Mount();
        __Logger.LogInformation("Device mount status => {MountStatus}. Process status => {Status}.",
            device.IsMount, Status);
    }

    private ProcessEntity AddNewProcess()
    {
        var (source, target) = ProcessSourceAndTarget();

        return __DBProcessContext.AddNewProcess(source, target, Settings, Type, __ClientResolver.GetClientType());
    }

    /// <summary>
    /// Sets the current process entity.
    /// </summary>
    /// <param name="processEntity">The process entity to set.</param>
    /// <returns>True if set successfully; otherwise, false.</returns>
    protected internal bool SetProcessEntity(ProcessEntity processEntity)
    {
        try
        {
            if (processEntity == null)
            {
                return false;
            }

            // The stored result becomes the current Status. That is how Run sees a resume and
            // restores statistics for a Paused session.
            Status = (ProcessStatus)processEntity.Result;
            DateStart = processEntity.DateStart;
            ProcessedBytes = processEntity.Progress;

            Settings = __SettingsSerializer.Deserialize<T>(processEntity.Settings);

            __DBProcessContext.CurrentProcessEntity = processEntity;

            // A missing speed graph makes the whole call fail and return false. A graph that fails
            // to deserialize is only logged, and the run goes on without its saved speeds.
            if (processEntity.SpeedGraphEntity is null)
            {
                throw new ApplicationException("SpeedGraphEntity is null");
            }

            try
            {
                ISpeedStatistics readStatistics = null;
                if (processEntity.SpeedGraphEntity.SerializedReadSpeedGraph is not null)
                {
                    readStatistics = __SpeedStatisticsSerializer.Deserialize(processEntity.SpeedGraphEntity.SerializedReadSpeedGraph);
                }

                ISpeedStatistics writeStatistics = null;
                if (processEntity.SpeedGraphEntity.SerializedWriteSpeedGraph is not null)
                {
                    writeStatistics = __SpeedStatisticsSerializer.Deserialize(processEntity.SpeedGraphEntity.SerializedWriteSpeedGraph);
                }

                Statistics.LoadSpeedStatistics(readStatistics, writeStatistics);
            }
            catch (Exception e)
            {
                __Logger.LogInformation("Can't load speed statistics. Error => {Exception}", e);
            }

            // Set only on success, so Setup creates the entity itself when this failed.
            IsProcessEntitySet = true;

            return true;
        }
        catch (Exception e)
        {
            __Logger.LogInformation("Can't set process entity. Error => {Exception}", e);

            return false;
        }
    }

    /// <summary>
    /// Restores the statistics information from the specified process entity.
    /// Can be overridden in derived classes for custom restore logic.
    /// </summary>
    /// <param name="processEntity">The process entity to restore from.</param>
    protected internal virtual void RestoreStatistics(ProcessEntity processEntity)
    {
        Statistics.Start(processEntity.Progress, RangeSettings.ByteOffset, RangeSettings.BytesCount);
    }

    /// <summary>
    /// Gets the total number of processed bytes.
    /// Can be overridden in derived classes for custom calculation logic.
    /// </summary>
    protected internal virtual long TotalProcessedBytes => Statistics.ProcessedBytes;

    /// <summary>
    /// Restores saved statistics from the process entity.
    /// </summary>
    /// <param name="processEntity">The process entity containing saved statistics.</param>
    protected internal void RestoreSavedStatistics(ProcessEntity processEntity)
    {
        RestoreStatistics(processEntity);
        // Comes after RestoreStatistics, so the speed is worked out from the restored byte count.
        Statistics.ProcessSpeed = CalculateAverageSpeed(processEntity);
    }

    private long CalculateAverageSpeed(ProcessEntity processEntity)
    {
        var time = processEntity.ProcessingTime ?? processEntity.TimeElapsed;
        // Bytes per second, using processing time when it exists. For example, 600,000,000 bytes
        // over 300 seconds gives 2,000,000. Zero time gives 0 instead of a division by zero.
        return time == 0 ? 0 : TotalProcessedBytes / time;
    }

    /// <summary>
    /// Updates target information, if necessary. Can be overridden.
    /// </summary>
    protected virtual void UpdateTarget()
    {
        // Allow extension
    }

    /// <summary>
    /// Updates source information, if necessary. Can be overridden.
    /// </summary>
    protected virtual void UpdateSource()
    {
        // Allow extension
    }

    /// <summary>
    /// Validates process settings and ranges. Can be overridden.
    /// </summary>
    /// <param name="client">The client to interact with the user.</param>
    /// <returns>True if validation succeeds; otherwise, false.</returns>
    protected virtual bool RunValidation(IClient client)
    {
        return __ProcessSettingsValidator.SetRangeSettingBytesCountIfZero(Settings, Source, client, true);
    }

    /// <summary>
    /// Metadata-only validation that runs before user interaction. Default: success.
    /// </summary>
    protected virtual bool RunPreValidation(IClient client) => true;

    /// <summary>
    /// Retrieves parameters for the current process IO operation.
    /// </summary>
    /// <param name="alignment">The alignment value.</param>
    /// <returns>The process IO parameters.</returns>
    protected ProcessIOParameters GetProcessIOParameters(int alignment)
    {
        return new ProcessIOParameters
        {
            ProcessStartFrom = RangeSettings.ByteOffset,
            ProcessedBytes = ProcessedBytes,
            Alignment = alignment
        };
    }

    private void SaveProcessStartTelemetry(bool isResuming)
    {
        if (isResuming)
        {
            SaveProgressTelemetry(ProcessStatus.Resume);
            return;
        }

        var payload = GetProcessStartedPayload();
        __OperationTelemetryFactory.OnStarted(payload);
    }

    /// <summary>
    /// Feature-specific data of a feature's started event (e.g. a link-speed test's device profile).
    /// Default: none.
    /// </summary>
    protected virtual Dictionary<string, string> GetProcessStartedPayload() => null;

    /// <summary>
    /// Builds the shared progress template of a feature's telemetry events.
    /// </summary>
    protected virtual FeatureProgressTelemetryModel CreateProgressTelemetryModel() => new()
    {
        Metrics = AvailableMetrics,
        BytesProcessed = Statistics.ProcessedBytes,
        AverageSpeed = Statistics.ProcessSpeed,
        TimeElapsed = CurrentProcessEntity.TimeElapsed
    };

    private void SaveProgressTelemetry(ProcessStatus status)
    {
        var model = CreateProgressTelemetryModel();

        // Error counts are added only when there are bad blocks, so a clean run leaves them at
        // their default values.
        if (CurrentProcessEntity.BadBlocks != null && CurrentProcessEntity.BadBlocks.Any())
        {
            model.ErrorCount = CurrentProcessEntity.BadBlocks.Count;
        }

        if (CurrentProcessEntity.TargetBadBlocks != null && CurrentProcessEntity.TargetBadBlocks.Any())
        {
            model.TargetErrorCount = CurrentProcessEntity.TargetBadBlocks.Count;
        }

        switch (status)
        {
            case ProcessStatus.Paused:
                __OperationTelemetryFactory.OnPause(model);
                break;
            case ProcessStatus.Stopped:
            case ProcessStatus.Aborted:
                __OperationTelemetryFactory.OnStopped(model);
                break;
            case ProcessStatus.Success:
                __OperationTelemetryFactory.OnCompleted(model);
                break;
            case ProcessStatus.Failed:
                __OperationTelemetryFactory.OnFailed(model, __ErrorMessage);
                break;
            case ProcessStatus.Resume:
                __OperationTelemetryFactory.OnResume(model);
                break;
            case ProcessStatus.Pausing:
            default:
                break;
        }
    }

    private void RestoreBadSectorsInformation(ProcessEntity processEntity)
    {
        if (processEntity.Source is not null)
        {
            __BadBlockService.RestoreBadSectors(DeviceId.FromRepresentation(processEntity.Source.NameId), processEntity.BadBlocks);
        }

        if (processEntity.Target is not null)
        {
            __BadBlockService.RestoreBadSectors(DeviceId.FromRepresentation(processEntity.Target.NameId), processEntity.TargetBadBlocks);
        }
    }

    #endregion
}
