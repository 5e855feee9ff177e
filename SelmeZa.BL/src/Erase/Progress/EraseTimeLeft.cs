/*
 * Time arithmetic for erase progress: it extrapolates the seconds left from the pace so far, and
 * decides when an expected finish has been overrun by more than a tolerated margin.
 */
namespace SelmeZa.BL.Erase.Progress;

public static class EraseTimeLeft
{
    private const int PERCENT_COMPLETE = 100;
    private const int MIN_PERCENT_FOR_PACE = 1;
    private static readonly TimeSpan __MinOverrunMargin = TimeSpan.FromMinutes(1);
    private static readonly TimeSpan __MaxOverrunMargin = TimeSpan.FromMinutes(10);
    private const double OVERRUN_MARGIN_SHARE = 0.1;

    public static long Extrapolate(TimeSpan elapsed, double percent, double startPercent = 0)
    {
        double percentDone = percent - startPercent;
        // Returns 0, meaning no estimate, until at least one percent has passed since the start,
        // and also at 100 percent or above.
        return percentDone < MIN_PERCENT_FOR_PACE || percent >= PERCENT_COMPLETE
            ? 0
            : (long)Math.Round(elapsed.TotalSeconds * (PERCENT_COMPLETE - percent) / percentDone);
    }

    public static bool IsOverrun(TimeSpan expected, TimeSpan overdue)
    {
        return overdue > OverrunMargin(expected);
    }

    private static TimeSpan OverrunMargin(TimeSpan expected)
    {
        // The margin is a tenth of expected, clamped to 1 to 10 minutes: 5 min gives 1 min, 30 min
        // gives 3 min, and 3 h gives 10 min.
        var share = expected * OVERRUN_MARGIN_SHARE;
        if (share < __MinOverrunMargin)
        {
            return __MinOverrunMargin;
        }

        return share > __MaxOverrunMargin
            ? __MaxOverrunMargin
            : share;
    }
}
