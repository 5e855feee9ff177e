using System.Diagnostics;
using SelmeZa.BL.Erase.Steps;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Devices.Erase.SecureErase;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace SelmeZa.BL.Erase.SecureErase;

/// <summary>
/// Erases a whole drive through its own controller with the drive's own secure erase command. The command
/// runs for minutes, and progress is shown against the estimate the drive gave, or a default when it gave none.
/// </summary>
public sealed class SecureEraseStep : FirmwareEraseStep<ISecureEraseDrive>
{
	private readonly EraseMode                            __EraseMode;
	private readonly DeviceInfo                           __DeviceInfo;
	private readonly DeviceId                             __DeviceId;
	private readonly ISecureEraseService                  __SecureEraseService;
	private readonly IBlockingCommandGuard                __BlockingCommandGuard;
	private readonly ILogger                              __Logger;
	private readonly TimeSpan                             __PollInterval;
	private readonly TimeSpan                             __ProgressFillDelay;
	private readonly SecureEraseMode                      __Mode;

	public SecureEraseStep(EraseMode mode, DeviceInfo deviceInfo, DeviceId deviceId, ISecureEraseService secureEraseService, IBlockingCommandGuard blockingCommandGuard, ISetupApiService setupApiService, ILogger logger, TimeSpan? pollInterval = null, TimeSpan? progressFillDelay = null)
		: base(setupApiService)
	{
		__EraseMode = mode;
		__DeviceInfo = deviceInfo;
		__DeviceId = deviceId;
		__SecureEraseService = secureEraseService;
		__BlockingCommandGuard = blockingCommandGuard;
		__Logger = logger;
		__PollInterval    = pollInterval    ?? EraseStepTimings.Default.SecureErasePollInterval;
		__ProgressFillDelay = progressFillDelay ?? EraseStepTimings.Default.SecureEraseProgressFillDelay;
		// Only modes that map to a secure erase mode are accepted; any other mode fails at
		// construction rather than when the step runs.
		__Mode = mode.ToSecureEraseMode() ?? throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
	}

	protected override string DevicePath => __DeviceInfo.DevicePath;

	protected override ISecureEraseDrive OpenDrive() => __SecureEraseService.Open(__DeviceInfo);

	protected override async Task<ProcessStatus> Execute(ISecureEraseDrive drive, EraseStepContext context, CancellationToken token)
	{
		try
		{
			// Held across the command, so no other blocking command reaches the controller meanwhile.
			using (await __BlockingCommandGuard.Enter(__DeviceInfo, token))
			{
				return await Erase(drive, context, token);
			}
		}
		catch (OperationCanceledException)
		{
			__Logger.LogInformation("STOP ERASE: SECURE ERASE on TARGET => {Target} stopped before it was sent", __DeviceId.Representation);
			return ProcessStatus.Stopped;
		}
		catch (Exception e) when (e is not SecureEraseFailedException)
		{
			__Logger.LogError(e, "SECURE ERASE: failed on TARGET => {Target}", __DeviceId.Representation);
			// Any fault other than our own failure type is rewrapped, so callers see a single
			// exception type carrying the mode name and the drive's password.
			throw new SecureEraseFailedException(Str.Get("Erase_SecureErase_NotFinished", ModeName, drive.Password));
		}
	}

	private async Task<ProcessStatus> Erase(ISecureEraseDrive drive, EraseStepContext context, CancellationToken token)
	{
		int minutes = drive.EstimatedMinutes(__Mode);
		__Logger.LogInformation("SECURE ERASE: {Mode} starting on TARGET => {Target}. Estimate => {Minutes} min", __Mode, __DeviceId.Representation, minutes);
		SecureEraseProgress progress = SecureEraseProgress.FromMinutes(minutes);
		context.Statistics.IsProgressKnown = true;

		// The drive command blocks, so it runs on the thread pool while this method keeps polling
		// for progress.
		Task<SecureEraseResult> command = Task.Run(() => drive.Erase(__Mode));
		// The stopwatch starts after the command is queued, and all progress is measured against
		// it.
		var elapsed = Stopwatch.StartNew();
		try
		{
			await ReportProgressWhileRunning(command, context.Statistics, progress, elapsed, token);
		}
		catch (OperationCanceledException) when (command.IsCompleted)
		{
			// The command was the one being watched, so its outcome is the one the run turns on.
			__Logger.LogInformation("STOP ERASE: drive finished before stop");
		}
		catch (OperationCanceledException)
		{
			__Logger.LogWarning("STOP ERASE: SECURE ERASE on TARGET => {Target} not interrupted, goes on without following as the app closes", __DeviceId.Representation);
			return ProcessStatus.Stopped;
		}

		// Awaiting here rethrows any exception from the command, which the outer catch turns into
		// a secure erase failure.
		SecureEraseResult result = await command;
		// The && binds tighter than the pattern test, so the drive's presence is checked for both
		// Failed and FailedWithPasswordSet results.
		if (result is SecureEraseResult.Failed or SecureEraseResult.FailedWithPasswordSet && drive.IsGone)
		{
			// The device has left the drive's path partway through, so the command's failure is no
			// account from the drive of how the erase ended.
			throw new SecureEraseFailedException(Str.Get("Erase_SecureErase_DeviceGone", ModeName, drive.Password));
		}
		if (result != SecureEraseResult.Success)
		{
			throw new SecureEraseFailedException(ErrorMessage(result, ModeName, drive.Password));
		}

		__Logger.LogInformation("SECURE ERASE: completed on TARGET => {Target}", __DeviceId.Representation);
		// The command reported success, but if the drive disappears while progress fills, the step
		// still fails.
		await FillProgress(drive, context, progress, token);

		if (token.IsCancellationRequested)
		{
			// The command ran to its end with the stop raised; the run is reported as cancelled and
			// the following steps are skipped.
			__Logger.LogInformation("STOP ERASE: SECURE ERASE finished by drive on TARGET => {Target}, next steps skipped", __DeviceId.Representation);
			return ProcessStatus.Stopped;
		}

		context.MarkComplete();
		return ProcessStatus.Success;
	}

	/// <summary>
	/// Reports progress until the command returns, stopping the report once the command has and leaving its
	/// outcome alone.
	/// </summary>
	private async Task ReportProgressWhileRunning(Task command, IProcessStatistics statistics, SecureEraseProgress progress, Stopwatch elapsed, CancellationToken token)
	{
		while (!command.IsCompleted)
		{
			// Cancellation throws here, in the middle of a wait, which is what the two catches in
			// Erase separate on whether the command had finished.
			await Task.Delay(__PollInterval, token);
			TimeSpan since = elapsed.Elapsed;
			statistics.Progress       = progress.PercentAt(since);
			statistics.TimeLeft       = progress.SecondsLeftAt(since);
			statistics.IsOverEstimate = progress.IsOverEstimateAt(since);
			statistics.EstimatedTime  = progress.EstimatedSeconds;
		}
	}

	/// <summary>
	/// Steps the shown share towards done one percent at a time, never finishing, so the screen does not
	/// stop mid-way after a drive that answered early. A drive that is gone meanwhile fails the step.
	/// </summary>
	private async Task FillProgress(ISecureEraseDrive drive, EraseStepContext context, SecureEraseProgress progress, CancellationToken token)
	{
		while (!progress.IsFilled && !token.IsCancellationRequested)
		{
			if (drive.IsGone)
			{
				__Logger.LogError("SECURE ERASE: TARGET => {Target} gone at {Percent}%, result not trusted", __DeviceId.Representation, context.Statistics.Progress);
				throw new SecureEraseFailedException(Str.Get("Erase_SecureErase_DeviceGone", ModeName, drive.Password));
			}
			// The wait ignores the token, so a stop takes effect only at the loop check and never
			// throws out of this method.
			await Task.Delay(__ProgressFillDelay, CancellationToken.None);
			context.Statistics.Progress = progress.Fill();
			context.Statistics.TimeLeft = progress.SecondsLeft;
		}
	}

	private string ModeName => __EraseMode.GetName(__DeviceInfo.DeviceType);

	private static string ErrorMessage(SecureEraseResult result, string modeName, string password) => result switch
	{
		SecureEraseResult.FailedWithPasswordSet   => Str.Get("Erase_SecureErase_FailedWithPasswordSet", modeName, password),
		SecureEraseResult.SecurityFrozen          => Str.Get("Erase_SecureErase_Frozen", modeName),
		SecureEraseResult.SecurityCountExpired => Str.Get("Erase_SecureErase_CountExpired", modeName),
		SecureEraseResult.SecurityLocked => Str.Get("Erase_SecureErase_Locked", modeName),
		SecureEraseResult.NotStarted       => Str.Get("Erase_SecureErase_NotStarted", modeName),
		_                                  => Str.Get("Erase_SecureErase_Failed", modeName),
	};
}
