/*
 * Turns a stream of percent readings into never-falling progress and a time-left estimate, and
 * pushes both into the process statistics. Report fixes a baseline, either at zero or at the first
 * reading. It can discard the first increases by moving the baseline forward. After that it
 * extrapolates remaining time from the pace since the baseline into an EraseTimeLeftCountdown.
 * ReportTimeLeft republishes the countdown between readings, and Complete forces 100 percent and
 * zero time left.
 */
using System.Diagnostics;
using SelmeZa.Common.Interfaces.Process;

namespace SelmeZa.BL.Erase.Progress;

public sealed class EraseProgressTracker
{
    private readonly IProcessStatistics __Statistics;
    private readonly Func<TimeSpan> __Elapsed;
    private readonly EraseTimeLeftCountdown __TimeLeft = new();

    private double? __StartPercent;
    private TimeSpan __PaceStartedAt;
    private int __PercentChangesToSkip;
    private double __ExactPercentDone;
    private int __PercentDone;
    private const int PERCENT_COMPLETE = 100;

    public EraseProgressTracker(IProcessStatistics statistics, bool startsAtFirstReport, int skippedPercentChanges,
        Func<TimeSpan> elapsed)
    {
        __Statistics = statistics;
        __Elapsed = elapsed;

        // Null means the baseline is taken from the first Report call; 0 means pace is measured
        // from elapsed zero.
        __StartPercent = startsAtFirstReport ? null : 0;
        __PercentChangesToSkip = skippedPercentChanges;
    }

    public EraseProgressTracker(IProcessStatistics statistics, bool startsAtFirstReport = false,
        int skippedPercentChanges = 0)
        : this(statistics, startsAtFirstReport, skippedPercentChanges, StopwatchClock())
    {
    }

    public void Report(double exactPercent)
    {
        if (__StartPercent is null)
        {
            __StartPercent = exactPercent;
            __PaceStartedAt = __Elapsed();

            __ExactPercentDone = exactPercent;
        }

        // Only a new highest reading moves the estimate. On the first reading after a null
        // baseline this test is false, so no estimate is made yet.
        if (exactPercent > __ExactPercentDone)
        {
            __ExactPercentDone = exactPercent;

            TimeSpan now = __Elapsed();
            if (__PercentChangesToSkip > 0)
            {
                __PercentChangesToSkip--;
                __StartPercent = exactPercent;
                __PaceStartedAt = now;
            }
            else
            {
                // E.g. a baseline of 10 percent at 0 s and a reading of 20 percent at 60 s give 60
                // * 80 / 10 = 480 s left.
                __TimeLeft.Estimate(now, EraseTimeLeft.Extrapolate(now - __PaceStartedAt, exactPercent,
                    __StartPercent.Value));
            }
        }

        // Truncated and never lowered, so a lower later reading keeps the shown percent.
        __PercentDone = Math.Max(__PercentDone, (int)exactPercent);

        __Statistics.Progress = __PercentDone;
        ReportTimeLeft();
    }

    public void Complete()
    {
        __TimeLeft.Estimate(__Elapsed(), 0);
        __PercentDone = PERCENT_COMPLETE;
        __Statistics.Progress = PERCENT_COMPLETE;
        ReportTimeLeft();
    }

    public void ReportTimeLeft()
    {
        TimeSpan elapsed = __Elapsed();
        __Statistics.TimeLeft = __TimeLeft.SecondsLeftAt(elapsed);
        __Statistics.IsOverEstimate = __TimeLeft.IsOverEstimateAt(elapsed);
        __Statistics.EstimatedTime = __TimeLeft.EstimatedSeconds;
    }

    private static Func<TimeSpan> StopwatchClock()
    {
        Stopwatch timer = Stopwatch.StartNew();
        return () => timer.Elapsed;
    }
}
