/*
 * Follows a running sanitize by polling the drive status until it stops running. Each percent goes
 * into an EraseProgressTracker, and time left is refreshed about once a second between polls. A
 * status read is retried while inconclusive, and the final status is mapped to a
 * SanitizePollOutcome, including drives that report they were never sanitized. __WasInProgress is
 * set once any running status is seen, and it changes both the retrying and the final mapping.
 * Failures other than cancellation are logged and become ProgressUnavailable.
 */
using System.Diagnostics;

using Microsoft.Extensions.Logging;

using SelmeZa.BL.Erase.Progress;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces.Devices.Erase.Sanitize;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Enums;

namespace SelmeZa.BL.Erase.Sanitize;

public class SanitizeStatusPoller
{
    private readonly ILogger __Logger;
    private readonly ISanitizeDrive __Target;
    private readonly IProcessStatistics __Statistics;
    private readonly TimeSpan __PollInterval;                 // Ako casto kontrolovat status skrinky
    private readonly int __StatusRetryDelayMs;                // Ako dlho sleepnut medzi opakovanim
    private readonly bool __IsAlreadyRunning;                 // Mazanie bezi este pred nami

    public const int STATUS_RETRY_DELAY_MS = 1_000;           // Cakaj 1 sek medzi dvoma pokusmi, o citanie statusu
    private const int MAX_STATUS_READ_RETRIES = 3;            // Max 3 pokusy

    /// <summary>
    /// The tracker starts at the first report, so the first reading is the baseline. The first
    /// increase after it only moves the baseline forward, so the estimate comes from later pace.
    /// </summary>
    private const int SKIPPED_START_PERCENT_CHANGES = 1;

    private readonly TimeSpan __TimeLeftTick = TimeSpan.FromSeconds(1);  // Aj medzi statusmi skrinky odpocitavam cas
    private Stopwatch __Elapsed;
    private readonly EraseProgressTracker __Progress;

    private bool __WasInProgress;

    public SanitizeStatusPoller(ILogger logger, ISanitizeDrive drive, IProcessStatistics statistics,
        TimeSpan pollInterval, int statusRetryDelayMs = STATUS_RETRY_DELAY_MS, bool isAlreadyRunning = false)
    {
        __Logger = logger;
        __Target = drive;
        __Statistics = statistics;
        __PollInterval = pollInterval;
        __StatusRetryDelayMs = statusRetryDelayMs;
        __IsAlreadyRunning = isAlreadyRunning;
        __Elapsed = Stopwatch.StartNew();
        __Progress = new EraseProgressTracker(__Statistics, true, SKIPPED_START_PERCENT_CHANGES);
    }

    public async Task<SanitizePollOutcome> PollUntilComplete(CancellationToken token)
    {
        try
        {
            // Zeroes shown progress and publishes the initial time left before the first status
            // read.
            __Statistics.Progress = 0;
            __Progress.ReportTimeLeft();

            SanitizeStatus currentStatus;

            // Citam status, pokym bezi
            while ((currentStatus = await ReadStatus(token)).IsRunning)
            {
                 __WasInProgress = true;

                __Progress.Report(currentStatus.ExactPercent);

                await WaitForNextStatus(token);
            }

            SanitizePollOutcome outcome = FinishedOutcome(currentStatus);

            if (outcome.Status.State == SanitizeState.Success)
            {
                __Progress.Complete();
            }

            return outcome;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            __Logger.LogError(ex, "SANITIZE: progress polling failed");
            return SanitizePollOutcome.ProgressUnavailable;
        }
    }

    private async Task<SanitizeStatus> ReadStatus(CancellationToken token)
    {
        SanitizeStatus status = __Target.GetStatus();

        int retry = 0;
        // Allows up to 3 extra reads, each after the retry delay, so one status can take 4 reads.
        while (retry < MAX_STATUS_READ_RETRIES && IsInconclusive(status))
        {
            await Task.Delay(__StatusRetryDelayMs, token);
            status = __Target.GetStatus();
            retry++;
        }

        return status;
    }

    private bool IsInconclusive(SanitizeStatus status)
    {
        // NeverSanitized is retried only before a running status was seen; after that it ends the
        // loop at once.
        return status.State == SanitizeState.Unknown ||
               (status.State == SanitizeState.NeverSanitized && !__WasInProgress);
    }

    private SanitizePollOutcome FinishedOutcome(SanitizeStatus status)
    {
        // NeverSanitized becomes success at 100 percent in two cases: after progress was seen, or
        // when nothing was seen and no running operation was being followed. While following an
        // already running operation it means NotRunning.
        SanitizePollOutcome outcome = status.State switch
        {
            SanitizeState.Unknown => UnreadableStatusOutcome(),

            SanitizeState.NeverSanitized when __WasInProgress => NoLongerInProgressOutcome(),

            SanitizeState.NeverSanitized when __IsAlreadyRunning => NotRunningOutcome(),
            SanitizeState.NeverSanitized => SilentDriveOutcome(),

            _ => SanitizePollOutcome.Completed(status)
        };

        return outcome;
    }

    private SanitizePollOutcome NoLongerInProgressOutcome()
    {
        __Logger.LogWarning("SANITIZE: no longer in progress and no result reported, treated as finished");
        return SanitizePollOutcome.Completed(new SanitizeStatus(SanitizeState.Success, 100, null));
    }

    private SanitizePollOutcome SilentDriveOutcome()
    {
        __Logger.LogWarning("SANITIZE: not reported in log page 81h, accepted command treated as finished");
        return SanitizePollOutcome.Completed(new SanitizeStatus(SanitizeState.Success, 100, null));
    }

    private SanitizePollOutcome NotRunningOutcome()
    {
        __Logger.LogWarning("SANITIZE: followed operation no longer reported");
        return SanitizePollOutcome.NotRunning;
    }

    private SanitizePollOutcome UnreadableStatusOutcome()
    {
        // Reached only when retries left the status Unknown. A gone target yields DeviceGone
        // without any warning.
        if (__Target.IsGone)
        {
            return SanitizePollOutcome.DeviceGone;
        }

        if (__WasInProgress)
        {
            __Logger.LogWarning("SANITIZE: status stopped answering after progress");
        }

        return SanitizePollOutcome.ProgressUnavailable;
    }

    private async Task WaitForNextStatus(CancellationToken token)
    {
        // The deadline is fixed up front, so the total wait stays at the poll interval whatever
        // the refreshes cost. A 5 s interval gives about five 1 s waits, each followed by a
        // time-left refresh.
        TimeSpan nextStatusAt = __Elapsed.Elapsed + __PollInterval;

        while (nextStatusAt - __Elapsed.Elapsed is TimeSpan remaining && remaining > TimeSpan.Zero)
        {
            await Task.Delay(remaining < __TimeLeftTick ? remaining : __TimeLeftTick, token);

            __Progress.ReportTimeLeft();
        }
    }
}
