namespace SelmeZa.UI.Controls.EraseMap;

/// <summary>
/// The parameter ranges the erase scenarios and the live erase map were designed within: the
/// erase overseer's front, the erase map's own extrapolation, and the catch-up that reconciles
/// the two streams.
/// </summary>
public sealed record EraseMapTuning
{
    /// <summary>
    /// The front's trailing wake, in cells.
    /// </summary>
    public double FrontWidth { get; init; } = 45.0d;

    /// <summary>
    /// The side-to-side variation of the front's trailing edge, in cells (0 – 48).
    /// </summary>
    public double FrontSpread { get; init; } = 48.0d;

    /// <summary>
    /// The seconds for one passage of the surface pulse (0.3 – 4).
    /// </summary>
    public double PulsePeriod { get; init; } = 1.4d;

    /// <summary>
    /// The trough depth of the progress cells' pulse (0.2 – 1).
    /// </summary>
    public double PulseDepth { get; init; } = 0.7d;

    /// <summary>
    /// The share the progress cells may run ahead of the reported progress while the front
    /// freezes, and the share they close per second once it resumes (0 – 0.2).
    /// </summary>
    public double ExtrapolationLimit { get; init; } = 0.05d;

    /// <summary>
    /// The seconds the catch-up visibly takes when the streams meet (0.1 – 10).
    /// </summary>
    public double CatchUpTime { get; init; } = 1.5d;

    /// <summary>
    /// The seconds the live map takes to visibly complete (0.1 – 10).
    /// </summary>
    public double CompletionTime { get; init; } = 0.42d;

    /// <summary>
    /// Multiplies the completion term of the sweep line.
    /// </summary>
    public double CompletionSweepBoost { get; init; } = 3.2d;

    /// <summary>
    /// Cells per second at which the sweep scans. The sweep's own duration derives from this and
    /// the grid size, so the constant crawl speed holds at every resolution.
    /// </summary>
    public double SweepColumnsPerSecond { get; init; } = 6.0d;

    /// <summary>
    /// The seconds the lines dwell between sweeps (0.2 – 5).
    /// </summary>
    public double SweepPause { get; init; } = 1.2d;

    /// <summary>
    /// The widest the finalising burst may become when the upstream phase outlives the chosen
    /// completion time.
    /// </summary>
    public double CompletionSweepMaxTime { get; init; } = 3.0d;

    /// <summary>
    /// The longest the completion hold may wait on a silent upstream stream before the map
    /// finishes on its own (0 – 10 seconds).
    /// </summary>
    public double StallIntervals { get; init; } = 3.0d;
}
