/*
 * Holds the latest seconds-left estimate and counts it down with elapsed time, so the shown value
 * keeps falling between estimates. Small upward revisions are held at the currently shown value,
 * and a positive estimate stops at a floor instead of reaching zero. Once the expected finish is
 * overrun by the EraseTimeLeft margin, the overrun flag latches and later estimates no longer move
 * the expected finish.
 */
namespace SelmeZa.BL.Erase.Progress;

public sealed class EraseTimeLeftCountdown
{
    private static readonly TimeSpan __MaxHeldGrowth = TimeSpan.FromMinutes(2);
    private static readonly TimeSpan __CountdownFloor = TimeSpan.FromMinutes(1);
    private const double MAX_HELD_GROWTH_SHARE = 0.2;

    private TimeSpan __Estimate;
    private TimeSpan __EstimatedAt;
    private TimeSpan? __Held;
    private TimeSpan? __Expected;
    private bool __IsOverEstimate;

    public void Estimate(TimeSpan elapsed, long secondsLeft)
    {
        var seconds = TimeSpan.FromSeconds(secondsLeft);

        var shown = ShownAt(elapsed);
        // A rise of at most 20 percent of shown, capped at 2 min, is held. E.g. shown 100 s and a
        // new 115 s keeps showing 100 s for 15 s, until the 115 s countdown falls below it.
        __Held = shown > TimeSpan.Zero &&
                 seconds > shown &&
                 seconds - shown <= AllowedGrowth(shown)
            ? shown
            : null;
        __Estimate = seconds;
        __EstimatedAt = elapsed;

        if (seconds > TimeSpan.Zero && !__IsOverEstimate)
        {
            __Expected = elapsed + seconds;
        }
    }

    public long SecondsLeftAt(TimeSpan elapsed)
    {
        return (long)ShownAt(elapsed).TotalSeconds;
    }

    public long EstimatedSeconds => (long)(__Expected ?? TimeSpan.Zero).TotalSeconds;

    public bool IsOverEstimateAt(TimeSpan elapsed)
    {
        if (!__IsOverEstimate && __Expected is { } expected && __Estimate > TimeSpan.Zero)
        {
            __IsOverEstimate = EraseTimeLeft.IsOverrun(expected, elapsed - expected);
        }

        return __IsOverEstimate;
    }

    private TimeSpan ShownAt(TimeSpan elapsed)
    {
        if (__Estimate <= TimeSpan.Zero)
        {
            return TimeSpan.Zero;
        }

        var countdown = __Estimate - (elapsed - __EstimatedAt);
        TimeSpan shown = __Held is { } held && held < countdown
            ? held
            : countdown;

        TimeSpan floor = __Held ?? __Estimate;
        // The floor is one minute, or the estimate or held value if shorter. E.g. an estimate of
        // 300 s stays at 60 s from 240 s on, until a new estimate arrives.
        floor = floor < __CountdownFloor ? floor : __CountdownFloor;
        return shown > floor ? shown : floor;
    }

    private static TimeSpan AllowedGrowth(TimeSpan shown)
    {
        TimeSpan growth = shown * MAX_HELD_GROWTH_SHARE;
        return growth > __MaxHeldGrowth ? __MaxHeldGrowth : growth;
    }
}
