/*
 * Reads the drive's Format NVM progress percent and passes it to an EraseProgressTracker built on
 * the shared statistics, which it also marks as having known progress. ReportWhileRunning polls
 * while a command task runs. WaitWhileFormatting polls afterwards until the drive stops giving a
 * percent or 30 minutes pass. Both end early on cancellation through Task.Delay.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.BL.Erase.Progress;
using SelmeZa.Common.Interfaces.Devices.Erase.FormatNvm;
using SelmeZa.Common.Interfaces.Process;

namespace SelmeZa.BL.Erase.FormatNvm;

/// <summary>
/// Checks how far a running <c>Format NVM</c> has gone.
/// </summary>
public sealed class FormatNvmProgressPoller
{
    private ILogger __Logger;
    private IFormatNvmDrive __Drive;
    private IProcessStatistics __Statistics;

    public FormatNvmProgressPoller(
        ILogger logger,
        IFormatNvmDrive drive,
        IProcessStatistics statistics,
        TimeSpan? pollInterval = null)
    {
        __Logger = logger;
        __Drive = drive;
        __Statistics = statistics;

        __PollInterval = pollInterval ?? __DefaultPollInterval;
        __Progress = new EraseProgressTracker(__Statistics, false);
    }

    private static readonly TimeSpan __DefaultPollInterval = TimeSpan.FromSeconds(1);
    private const int PROGRESS_WAIT_LIMIT_MINUTES = 30;
    private readonly TimeSpan __PollInterval;
    private readonly EraseProgressTracker __Progress;

    public async Task ReportWhileRunning(Task command, CancellationToken token)
    {
        // The task is checked only between polls. A null percent does not stop this loop; only the
        // command's completion does.
        while (!command.IsCompleted)
        {
            // The delay comes before each read, so a command that ends within the first interval
            // gets no report.
            await Task.Delay(__PollInterval, token);
            TryReportProgress();
        }
    }

    public async Task WaitWhileFormatting(CancellationToken token)
    {
        var waited = System.Diagnostics.Stopwatch.StartNew();
        while (waited.Elapsed < TimeSpan.FromMinutes(PROGRESS_WAIT_LIMIT_MINUTES))
        {
            // The read comes first, so a drive that gives no percent at the start ends the wait
            // without any delay.
            if (!TryReportProgress()) return;
            await Task.Delay(__PollInterval, token);
        }

        // When the limit is reached it only logs and returns normally; it throws no exception.
        __Logger.LogWarning("FORMAT NVM: progress wait limit reached. Minutes => {Minutes}", PROGRESS_WAIT_LIMIT_MINUTES);
    }

    private bool TryReportProgress()
    {
        var percent = __Drive.GetProgressPercent();
        // Null means no progress is available; the tracker and statistics are left unchanged.
        if (percent == null) return false;

        __Progress.Report(percent.Value);
        __Statistics.IsProgressKnown = true;
        return true;
    }
}
