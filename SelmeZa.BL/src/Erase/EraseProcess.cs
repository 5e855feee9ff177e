/*
 * Runs an erase of one target device as a process. SetTarget opens the disk read-write and, for
 * non-overwrite modes, marks it as erasing. RunValidation fixes the byte range and whether
 * progress is known. RunInternal then chains signature preparation, the built erase steps,
 * signature verification and an optional format, each running only while the status is still
 * Success. Resume state lives on CurrentProcessEntity as a completed-step count plus processed
 * bytes, and both GetResumePoint and RestoreStatistics turn it back into a position.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.BL.Erase.Check;
using SelmeZa.BL.Erase.Progress;
using SelmeZa.BL.Erase.Steps;
using SelmeZa.BL.Process;
using SelmeZa.BL.Settings;
using SelmeZa.BL.Settings.Telemetry;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Partitions;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Models.Telemetry;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;

namespace SelmeZa.BL.Erase;

public class EraseProcess : BaseProcess<EraseSettings>
{
	public override ProcessType Type => ProcessType.Erase;

	/// <summary>
	/// Resume needs both the current and the last settings to allow it, which EraseSettings grants
	/// only to modes whose interruption is Pause.
	/// </summary>
	protected override bool CanResumeLastSession(EraseSettings lastSettings) =>
		Settings.CanResume() && lastSettings.CanResume();

	protected override bool TakesBeforeSnapshots => !Settings.TracksRunningSanitize;

	const string STEP_TYPE_WRITE = "Write";
	const string STEP_TYPE_VERIFY = "Verify";
	const string STEP_TYPE_FORMAT = "Format";

	IDataSourceFormatProvider __FormatProvider = null!;
	EraseStepFactory __StepFactory = null!;
	EraseProgressExpectation __ProgressExpectation = null!;
	EraseModeAvailabilityCheck __ModeAvailabilityCheck = null!;
	IWinPEService __WinPEService = null!;
	IFirmwareErasingDrives __FirmwareErasingDrives = null!;
	/// <summary>
	/// Filled in SetTarget and reused by the started payload and progress telemetry; null until
	/// then.
	/// </summary>
	IReadOnlyDictionary<string, string?>? __TelemetryContext;
	/// <summary>
	/// Held only for non-overwrite modes, from SetTarget until DisposeTarget releases it.
	/// </summary>
	IDisposable? __ErasingMark;

	IDevice TargetDevice { get; set; } = null!;

	public EraseSettings EraseSettings => Settings;
	public DeviceType TargetDeviceType => CurrentProcessEntity?.Target?.DeviceType ?? default;

	public EraseProcess(ILogger<BaseProcess<EraseSettings>> logger, BaseProcessParam baseProcessParam,
		IProcessOperationTelemetryFactory telemetryFactory, IDataSourceFormatProvider formatProvider,
		EraseStepFactory stepFactory, EraseProgressExpectation progressExpectation,
		EraseModeAvailabilityCheck modeAvailabilityCheck, IWinPEService winPEService,
		IFirmwareErasingDrives firmwareErasingDrives)
		: base(logger, baseProcessParam, telemetryFactory.Create(ProcessType.Erase))
	{
		__FormatProvider = formatProvider;
		__StepFactory = stepFactory;
		__ProgressExpectation = progressExpectation;
		__ModeAvailabilityCheck = modeAvailabilityCheck;
		__WinPEService = winPEService;
		__FirmwareErasingDrives = firmwareErasingDrives;
	}

	protected override async Task<ProcessResult> RunInternal(CancellationToken token)
	{
		// Start runs only while no write-speed statistics exist, so existing ones are left in
		// place instead of being restarted.
		if (Statistics.WriteSpeedStatistics is null)
			Statistics.Start(0, RangeSettings.ByteOffset, RangeSettings.BytesCount);

		var signatureCheck = CreateSignatureCheck();
		// The entity shares the check's state, which CompleteResult later finalizes.
		CurrentProcessEntity.EraseCheck = signatureCheck.State;

		// Overwrite modes and sanitize tracking skip this check; any other mode that is
		// unavailable throws before steps are built.
		if (!Settings.Mode.IsOverwrite() && !Settings.TracksRunningSanitize)
			EnsureModeAvailable();

		IReadOnlyList<IEraseStep> steps = __StepFactory.Build(Settings, TargetDevice);
		// The resume point is taken before preparation so IsPrepareNeeded can decide whether an
		// earlier run already prepared the signature.
		var resumePoint = GetResumePoint(steps);

		// A wipe that tracks firmware's own sanitize run has nothing of its own to check.
		bool checksSignature = !Settings.TracksRunningSanitize;
		if (!checksSignature)
			signatureCheck.SkipSignature();
		var result = checksSignature && EraseSignatureCheck.IsPrepareNeeded(resumePoint)
			? await signatureCheck.Prepare(token)
			: ProcessStatus.Success;

		// Each stage runs only while the previous one left the status at Success, so a stop or
		// failure skips the rest.
		result = result is ProcessStatus.Success
			? await new EraseStepRunner(Statistics).Run(
				steps,
				resumePoint,
				completedSteps => CurrentProcessEntity.CompletedSteps = completedSteps,
				RecordWritePass,
				token)
			: result;

		// A firmware erase does not finish the per-step bytes counter itself - mark the run
		// complete explicitly so the bar and clock stop.
		if (result is ProcessStatus.Success && !Settings.Mode.IsOverwrite())
		{
			Statistics.IsProgressKnown = true;
			Statistics.Progress = 100;
		}

		result = result is ProcessStatus.Success && checksSignature
			? await signatureCheck.Verify(token)
			: result;

		result = result is ProcessStatus.Success
			? await FormatTarget(token)
			: result;

		return new ProcessResult
		{
			Status = result.WhenStopped(Settings)
		};
	}

	protected override void CompleteResult(ProcessResult result)
	{
		// A stopped run leaves the check as it is; every other status completes it, creating an
		// empty check if the entity had none.
		if (result.Status is ProcessStatus.Stopped)
			return;

		result.EraseCheck = EraseCheckCompletion.Complete(
			CurrentProcessEntity.EraseCheck ??= new(),
			result.Status);
	}

	/// <summary>
	/// Refuses an erase mode the target cannot perform.
	/// </summary>
	void EnsureModeAvailable()
	{
		var target = DeviceService.GetDeviceInfo(
			SourceTargetSettings.TargetId.FromNameId<DeviceId>(),
			GetDevicesRequest.QuickRequest);
		// Null means the mode is available; any message is logged and then aborts the run through
		// the exception.
		string? unavailable = __ModeAvailabilityCheck.UnavailableMessage(Settings.Mode, target);
		if (unavailable is null)
			return;

		__Logger.LogError(
			"ERASE: {Mode} unavailable on TARGET => {Model}. Reason => {Message}",
			Settings.Mode,
			target.Model,
			unavailable);

		throw new EraseModeUnavailableException(unavailable);
	}

	/// <summary>
	/// Formats the target after the wipe. <c>FileSystemType.None</c> skips the step.
	/// </summary>
	async Task<ProcessStatus> FormatTarget(CancellationToken token)
	{
		if (Settings.FileSystemAfterErase is FileSystemType.None)
			return ProcessStatus.Success;
		// Cancellation is looked at once here; the format call itself gets no token.
		if (token.IsCancellationRequested)
			return ProcessStatus.Stopped;

		var formatter = new TargetFormatter(
			Settings.FileSystemAfterErase,
			TargetDevice,
			SourceTargetSettings.TargetId.FromNameId<DeviceId>(),
			__FormatProvider,
			DeviceService,
			__Preprocessing);

		// A failed format throws from TargetFormatter, so this method returns only Success or
		// Stopped.
		await formatter.Format();
		return ProcessStatus.Success;
	}

	void RecordWritePass(IEraseStep step)
	{
		// Only write passes record speed, and each later write pass overwrites the stored average.
		if (!step.IsWritePass)
			return;

		if (Statistics.WriteSpeedStatistics.TryGetAverageSpeed(out long speed))
			CurrentProcessEntity.WriteSpeed = speed;
	}

	/// <summary>
	/// Where the run resumes: the recorded count of completed steps plus the processed bytes
	/// inside the next step.
	/// </summary>
	EraseResumePoint GetResumePoint(IReadOnlyList<IEraseStep> steps)
	{
		// The stored count is clamped to the plan, so a count from a longer plan cannot index past
		// the end. With 3 steps and a stored 5, the result is (3, 0) and nothing is left to run.
		int completedSteps = Math.Min(CurrentProcessEntity.CompletedSteps, steps.Count);
		if (completedSteps >= steps.Count)
			return new(completedSteps, 0);

		// Carried bytes are clamped to the step's size; a 1000-byte step with 1500 processed bytes
		// resumes at 1000.
		return new(completedSteps,
			Math.Clamp(ProcessedBytes, 0, steps[completedSteps].SizeInBytes));
	}

	EraseSignatureCheck CreateSignatureCheck()
	{
		long firstByte = RangeSettings.ByteOffset;
		long devicePortion = TargetDevice.SizeInBytes - firstByte;

		// The selected range bounds the wipe; the signature snapshot covers that same portion.
		long limit = RangeSettings.BytesCount == 0
			? devicePortion
			: Math.Min(RangeSettings.BytesCount, devicePortion);

		var plan = new EraseSignatureSectorPlan(
			firstByte,
			limit,
			TargetDevice.SectorSize,
			10);

		return new EraseSignatureCheck(
			TargetDevice,
			plan,
			__Preprocessing,
			__Logger,
			CurrentProcessEntity.EraseCheck);
	}

	/// <summary>
	/// Places the bar by the completed passes plus the progress inside the current pass,
	/// and restores which pass the run is in.
	/// </summary>
	protected internal override void RestoreStatistics(ProcessEntity processEntity)
	{
		base.RestoreStatistics(processEntity);

		// Without effective passes, only the base restore applies.
		IReadOnlyList<ErasePass> passes = ErasePassSequence.Effective(Settings.Passes);
		if (passes.Count is 0)
			return;

		long perPass = Statistics.ProcessBytesCount;
		long total = perPass * passes.Count;

		int completedSteps = Math.Clamp(processEntity.CompletedSteps, 0, passes.Count);
		// Progress on the entity is taken as bytes inside the current pass. With 1000 bytes per
		// pass, 3 passes, 1 completed step and 250 bytes, processed is 1250 of 3000, the bar shows
		// 41% and the pass number is 2.
		long processed = Math.Min(completedSteps * perPass + processEntity.Progress, total);

		// A finished plan stays on its last pass: 3 of 3 completed gives pass 3.
		int passNumber = Math.Min(completedSteps + 1, passes.Count);
		Statistics.Progress = total is 0 ? 0 : (int)(processed * 100 / total);
		// Every pass kind except Verify counts as a write pass.
		Statistics.SetPassInfo(passNumber, passes.Count, passes[passNumber - 1].Kind is not ErasePassKind.Verify);
	}

	/// <summary>
	/// For pass 2 with 1000 bytes per pass and 300 processed, the total is 1300; without pass info
	/// the base count is used.
	/// </summary>
	protected internal override long TotalProcessedBytes =>
		Statistics.PassCount is not 0
			? (Statistics.CurrentPass - 1) * Statistics.ProcessBytesCount + Statistics.ProcessedBytes
			: base.TotalProcessedBytes;

	public override IDevice SetTarget()
	{
		var deviceId = SourceTargetSettings.TargetId.FromNameId<DeviceId>();
		// The open disk is what the step factory, the signature check and the formatter all work
		// on.
		TargetDevice = DeviceService.GetDisk(deviceId, OpenMode.ReadWrite);

		var deviceInfo = DeviceService.GetDeviceInfo(deviceId, GetDevicesRequest.LongRequest);

		// The mark is released in DisposeTarget.
		if (!Settings.Mode.IsOverwrite())
			__ErasingMark = __FirmwareErasingDrives.MarkErasing(deviceInfo);

		__TelemetryContext =
			ProcessStartedPayloadBuilder.BuildEraseContext(
				settings: Settings,
				targetDeviceType: deviceInfo.DeviceType,
				usbBridge: DeviceService.GetUsbBridge(deviceInfo),
				isRunningInWinPe: __WinPEService.IsRunningInWinPE());

		__Logger.LogInformation("Erase. Set TARGET => success");
		return TargetDevice;
	}

	/// <summary>
	/// An erase has no source, same as format.
	/// </summary>
	public override IDevice? SetSource()
	{
		__Logger.LogInformation("Erase. Set SOURCE => skipped.");
		return null;
	}

	protected override bool RunValidation(IClient client)
	{
		// A zero byte count is filled in first so the range validation sees the real size.
		if (!__ProcessSettingsValidator
				.SetRangeSettingBytesCountIfZero(Settings, Target, client, isSource: false))
			return false;

		if (!__ProcessSettingsValidator
				.ValidateRangeSettings(Target, RangeSettings, Client, isSource: false))
			return false;

		// Decides whether the bar shows a percentage for this mode and target.
		Statistics.IsProgressKnown =
			__ProgressExpectation.IsKnown(Settings.Mode, SourceTargetSettings.TargetId);
		return true;
	}

	protected override Dictionary<string, string> GetProcessStartedPayload()
	{
		var eraseBuilder = new ProcessStartedPayloadBuilder(DeviceService);
		return eraseBuilder.BuildEraseSettings(Settings, Target.NameId, __TelemetryContext);
	}

	protected override FeatureProgressTelemetryModel CreateProgressTelemetryModel()
	{
		var model = base.CreateProgressTelemetryModel();
		model.IsVerificationFailed =
			CurrentProcessEntity.EraseCheck?.Status is EraseCheckStatus.Failed;
		model.Context = __TelemetryContext;

		// A firmware erase or a run without passes reports the same shape as create/format.
		if (!Settings.Mode.IsOverwrite() || Statistics.PassCount is 0)
			return model;

		model.CurrentPass = Statistics.CurrentPass;
		model.PassType = GetCurrentStepType();
		model.TotalBytesProcessed = TotalProcessedBytes;

		return model;
	}

	/// <summary>
	/// The kind of step the run is currently executing.
	/// </summary>
	string GetCurrentStepType()
	{
		// The signature check is reported as a verify step.
		if (__Preprocessing.PreprocessingType is PreprocessingType.WritingSignature or PreprocessingType.VerifyingSignature)
			return STEP_TYPE_VERIFY;

		// Format is reported once the completed steps reach the pass count and a file system was
		// chosen.
		if (Settings.FileSystemAfterErase is not FileSystemType.None &&
			CurrentProcessEntity.CompletedSteps == Statistics.PassCount)
			return STEP_TYPE_FORMAT;

		return Statistics.IsCurrentPassWrite ? STEP_TYPE_WRITE : STEP_TYPE_VERIFY;
	}

	protected override void DisposeTarget()
	{
		// The erasing mark is released before the base closes the target.
		__ErasingMark?.Dispose();
		base.DisposeTarget();
	}

	public override void Dispose()
	{
		base.Dispose();
		Target?.Dispose();
	}
}
