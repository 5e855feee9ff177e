using SelmeZa.BL.Erase.Progress;

namespace SelmeZa.BL.Erase.SecureErase;

/// <summary>
/// Turns the drive's command, which reports nothing while it runs, into a figure that advances while the
/// erase does. The estimate is the drive's own, or a fixed default when it offers none; progress is
/// measured by the elapsed time against that estimate.
/// </summary>
public sealed class SecureEraseProgress
{
	/// <summary>
	/// Running progress stops at 99 so that 100 is shown only when the step itself completes.
	/// </summary>
	private const int MAX_RUNNING_PERCENT = 99;

	// What a drive that gives no estimate is given to cover.
	private static readonly TimeSpan __Unknown = TimeSpan.FromMinutes(2);
	/// <summary>
	/// Each extension adds one minute; a two-minute estimate at 3m30s elapsed becomes four minutes,
	/// giving 99 × 210 / 240 = 86%.
	/// </summary>
	private static readonly TimeSpan __Extension = TimeSpan.FromMinutes(1);

	private readonly EraseTimeLeftCountdown      __TimeLeft = new ();
	private          TimeSpan                    __Estimate;
	private          int                         __Reported;
	private          long                        __SecondsLeft;
	private          (int Percent, long Left)?   __FillStart;

	private SecureEraseProgress(TimeSpan estimate)
	{
		__Estimate = estimate;
		__TimeLeft.Estimate(TimeSpan.Zero, (long) estimate.TotalSeconds);
	}

	/// <summary>The estimate the run counts down from, never less than what is shown.</summary>
	public long EstimatedSeconds => __TimeLeft.EstimatedSeconds;

	/// <summary>True when the run has outlasted its estimate and could soon end with nothing shown.</summary>
	public bool IsOverEstimateAt(TimeSpan elapsed) => __TimeLeft.IsOverEstimateAt(elapsed);

	public static SecureEraseProgress FromMinutes(int minutes) => new (minutes > 0 ? TimeSpan.FromMinutes(minutes) : __Unknown);

	/// <summary>
	/// The share of the estimate that has passed, capped just short of done. Never lower than the last
	/// answer, and when the estimate proves too small it is stretched rather than pinned.
	/// </summary>
	public int PercentAt(TimeSpan elapsed)
	{
		while (elapsed >= __Estimate)
		{
			// Outgrown but still running: extend rather than sit at the cap for the rest of it.
			__Estimate += __Extension;
		}

		// With a ten-minute estimate at five minutes elapsed, this gives 99 × 300 / 600 = 49%.
		int percent = Math.Min((int) (MAX_RUNNING_PERCENT * elapsed.TotalSeconds / __Estimate.TotalSeconds), MAX_RUNNING_PERCENT);
		// Extending the estimate lowers the computed share, so the highest value so far is kept to
		// stop the shown figure going backwards.
		__Reported = Math.Max(__Reported, percent);
		return __Reported;
	}

	public long SecondsLeftAt(TimeSpan elapsed) => __SecondsLeft = __TimeLeft.SecondsLeftAt(elapsed);

	/// <summary>The seconds left as last computed by <see cref="SecondsLeftAt"/> or <see cref="Fill"/>.</summary>
	public long SecondsLeft => __SecondsLeft;

	public bool IsFilled => __Reported >= MAX_RUNNING_PERCENT;

	/// <summary>
	/// Steps the shown share towards done, one percent at a time and never finishing, so a drive that
	/// returns before the elapsed time suggests does not leave the screen frozen.
	/// </summary>
	/// <remarks>
	/// The delay between steps is left to the caller.
	/// </remarks>
	public int Fill()
	{
		(int Percent, long Left) start = __FillStart ??= (__Reported, __SecondsLeft);
		__Reported = Math.Min(__Reported + 1, MAX_RUNNING_PERCENT);
		int done = MAX_RUNNING_PERCENT - start.Percent;
		// Seconds left shrink in step with the remaining percent: starting at 90% with 60s left,
		// reaching 95% gives 60 × 4 / 9 = 26s.
		__SecondsLeft = done > 0 ? start.Left * (MAX_RUNNING_PERCENT - __Reported) / done : 0L;
		return __Reported;
	}
}
