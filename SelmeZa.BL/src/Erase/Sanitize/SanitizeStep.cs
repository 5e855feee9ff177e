/*
 * Runs a firmware sanitize erase step. It either starts a sanitize on the opened drive or follows
 * one that is already running. It then tracks it with SanitizeStatusPoller and turns the poll
 * outcome into a ProcessStatus or a SanitizeFailedException with a localized message. Start and
 * tracking both run inside the device's blocking command guard. The device path is marked
 * unreadable for sanitizing before the start command, and the mark is withdrawn on some start
 * refusals and when tracking reaches a definite end.
 */
using SelmeZa.BL.Erase.Steps;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Devices.Erase.Sanitize;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Enums;

using Microsoft.Extensions.Logging;

namespace SelmeZa.BL.Erase.Sanitize;

internal sealed class SanitizeStep : FirmwareEraseStep<ISanitizeDrive>
{
    private readonly EraseMode __Mode;
    private readonly string __OverwritePattern;
    private readonly DeviceInfo __DeviceInfo;
    private readonly DeviceId __DeviceId;
    private readonly ISanitizeService __SanitizeService;
    private readonly IUnreadableDrives __UnreadableDrives;
    private readonly IBlockingCommandGuard __BlockingCommandGuard;
    private readonly ILogger __Logger;

    /// <summary>
    /// When set, Start is skipped, and the poller treats NeverSanitized as NotRunning instead of
    /// success.
    /// </summary>
    private readonly bool __TracksRunningSanitize;
    private readonly int __StatusRetryDelayMs;

    private readonly TimeSpan __PollInterval;
    private readonly TimeSpan __OverwritePollInterval;

    /// <summary>
    /// Null when the mode maps to no sanitize action. Start then fails, while following still works
    /// and logs an unknown kind.
    /// </summary>
    private readonly SanitizeAction? __RequestedAction;

    public SanitizeStep(EraseMode mode, string overwritePattern, DeviceInfo deviceInfo,
        DeviceId deviceId, ISanitizeService sanitizeService, IUnreadableDrives unreadableDrives,
        IBlockingCommandGuard blockingCommandGuard, ISetupApiService setupApiService, ILogger logger,
        bool tracksRunningSanitize = false, int statusRetryDelayMs = SanitizeStatusPoller.STATUS_RETRY_DELAY_MS,
        TimeSpan? pollInterval = null, TimeSpan? overwritePollInterval = null)
        : base(setupApiService)
    {
        __Mode = mode;
        __OverwritePattern = overwritePattern;
        __DeviceInfo = deviceInfo;
        __DeviceId = deviceId;
        __SanitizeService = sanitizeService;
        __UnreadableDrives = unreadableDrives;
        __BlockingCommandGuard = blockingCommandGuard;
        __Logger = logger;
        __TracksRunningSanitize = tracksRunningSanitize;
        __StatusRetryDelayMs = statusRetryDelayMs;
        __PollInterval = pollInterval ?? EraseStepTimings.Default.SanitizePollInterval;

        __OverwritePollInterval = overwritePollInterval ?? EraseStepTimings.Default.SanitizeOverwritePollInterval;
        __RequestedAction = __Mode.ToSanitizeAction();
    }

    protected override string DevicePath => __DeviceInfo.DevicePath;

    // Otvorím disk
    protected override ISanitizeDrive OpenDrive() => __SanitizeService.Open(__DeviceInfo);

    protected override async Task<ProcessStatus> Execute(ISanitizeDrive drive, EraseStepContext context,
        CancellationToken token)
    {
        // Built before the guard is entered, so the poller's deadline stopwatch and the tracker's
        // clock both include any wait for the guard.
        SanitizeStatusPoller poller = new(__Logger, drive, context.Statistics, PollInterval(),
            __StatusRetryDelayMs, __TracksRunningSanitize);

        try
        {
            // The guard is held across the start and the whole tracking, and is released when
            // Track returns or throws.
            using (await __BlockingCommandGuard.Enter(__DeviceInfo, token))
            {
                if (__TracksRunningSanitize)
                {
                    // Following an existing operation always marks progress as known; a fresh
                    // start takes the drive's own flag.
                    context.Statistics.IsProgressKnown = true;
                    __Logger.LogInformation("SANITIZE: {Action} already running on TARGET => {Target}, following",
                        __RequestedAction?.ToString() ?? "of an unknown kind", __DeviceId.Representation);
                }
                else
                {
                    context.Statistics.IsProgressKnown = drive.IsProgressKnown;
                    await Start(drive, token);
                }

                return await Track(drive, poller, token);
            }
        }
        catch (OperationCanceledException)
        {
            __Logger.LogWarning("SANITIZE: {Action} may still be running after stop",
                __RequestedAction);
            return ProcessStatus.Stopped;
        }
        catch (Exception ex) when (ex is not SanitizeFailedException)
        {
            __Logger.LogError(ex, "SANITIZE: failed on TARGET => {Target}", __DeviceId.Representation);
            throw new SanitizeFailedException(Str.Get("Erase_Sanitize_NotFinished", ModeName));
        }
    }

    private async Task Start(ISanitizeDrive drive, CancellationToken token)
    {
        SanitizeAction action = __RequestedAction ??
            throw new SanitizeFailedException(Str.Get("Erase_Sanitize_NotStarted", ModeName));

        __Logger.LogInformation("SANITIZE: {Action} starting on TARGET => {Target}", action, __DeviceId.Representation);

        SanitizeStatus currentStatus = drive.GetStatus();
        // A running sanitize is refused before any command is sent and before the unreadable mark
        // is set.
        if (currentStatus.IsRunning)
        {
            __Logger.LogWarning("SANITIZE: already running on TARGET => {Target}, not started",
                __DeviceId.Representation);
            throw new SanitizeFailedException(Str.Get("Erase_Sanitize_AlreadyRunning", ModeName));
        }

        bool isInFailureMode = currentStatus.State == SanitizeState.Failed;
        // A drive left in failure state is cleared first. The flag also picks the error message if
        // the start then fails.
        if (isInFailureMode)
        {
            __Logger.LogInformation("SANITIZE: TARGET => {Target} in failure mode, exiting before start",
                __DeviceId.Representation);
            drive.ClearFailureState();
        }

        // The mark is set before the start command. The token given to Task.Run only prevents the
        // start from being scheduled; it does not interrupt a start already running.
        __UnreadableDrives.Add(__DeviceInfo.DevicePath, UnreadableReason.Sanitizing);
        SanitizeResult startResult = await Task.Run(() => drive.StartSanitize(action, __OverwritePattern), token);

        switch (startResult)
        {
            // These three results withdraw the mark before the throw below; other non-success
            // results keep it.
            case SanitizeResult.NotSupported:
            case SanitizeResult.Frozen:
            case SanitizeResult.Failed:
                __UnreadableDrives.Remove(__DeviceInfo.DevicePath, UnreadableReason.Sanitizing);
                break;
        }

        if (startResult != SanitizeResult.Success)
        {
            throw new SanitizeFailedException(StartErrorMessage(startResult, isInFailureMode, ModeName));
        }
    }

    private async Task<ProcessStatus> Track(ISanitizeDrive drive, SanitizeStatusPoller poller, CancellationToken token)
    {
        SanitizePollOutcome outcome = await poller.PollUntilComplete(token);
        // Only ProgressUnavailable keeps the unreadable mark; completed, gone and not-running
        // outcomes remove it.
        ForgetIfFinished(outcome);

        // A failed sanitize is cleared on the drive before GetResult turns it into an exception.
        if (outcome.Status.State == SanitizeState.Failed)
        {
            drive.ClearFailureState();
        }

        return GetResult(outcome, ModeName);
    }

    private void ForgetIfFinished(SanitizePollOutcome outcome)
    {
        switch (outcome.Result)
        {
            case SanitizePollResult.Completed:
            case SanitizePollResult.DeviceGone:
            case SanitizePollResult.NotRunning:
                __UnreadableDrives.Remove(__DeviceInfo.DevicePath, UnreadableReason.Sanitizing);
                break;
        }
    }

    private TimeSpan PollInterval()
    {
        // Only the overwrite action uses its own interval; a null action uses the regular one.
        return __RequestedAction == SanitizeAction.Overwrite ? __OverwritePollInterval : __PollInterval;
    }

    private string ModeName => __Mode.GetName(__DeviceInfo.DeviceType);

    private static string StartErrorMessage(SanitizeResult startResult, bool isInFailureMode, string modeName)
    {
        // Arm order matters. AlreadyRunning and Frozen keep their own messages even in failure
        // mode. Any other result in failure mode, e.g. Failed or NotSupported, gives the
        // failure-mode message.
        return startResult switch
        {
            SanitizeResult.AlreadyRunning => Str.Get("Erase_Sanitize_AlreadyRunning", modeName),
            SanitizeResult.Frozen => Str.Get("Erase_Sanitize_Frozen", modeName),
            _ when isInFailureMode => Str.Get("Erase_Sanitize_FailureMode", modeName),
            SanitizeResult.Failed => Str.Get("Erase_Sanitize_Failed", modeName),
            _ => Str.Get("Erase_Sanitize_NotStarted", modeName)
        };
    }

    private static ProcessStatus GetResult(SanitizePollOutcome outcome, string modeName)
    {
        // Completed with a state other than Success or Failed falls through, like
        // ProgressUnavailable, to the progress-unavailable failure.
        switch (outcome.Result)
        {
            case SanitizePollResult.Completed:
                if (outcome.Status.State == SanitizeState.Success)
                {
                    return ProcessStatus.Success;
                }

                if (outcome.Status.State == SanitizeState.Failed)
                {
                    throw new SanitizeFailedException(Str.Get("Erase_Sanitize_Failed", modeName));
                }

                break;

            case SanitizePollResult.DeviceGone:
                throw new SanitizeFailedException(Str.Get("Erase_Sanitize_DeviceGone", modeName));

            case SanitizePollResult.NotRunning:
                throw new SanitizeFailedException(Str.Get("Erase_Sanitize_NotRunning", modeName));
        }

        throw new SanitizeFailedException(Str.Get("Erase_Sanitize_ProgressUnavailable", modeName));
    }
}
