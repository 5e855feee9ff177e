/*
 * Animates a grid of cells for a crypto erase. Before completion each cell twinkles on its own.
 * After Complete, a shared, accelerating cascade clock passes per-cell thresholds, so cells
 * agitate, fade and empty in clustered patches. Phases, periods and thresholds are fixed in the
 * constructor; Advance only moves two clocks, and GetCell works out each cell from them on demand.
 * Freeze works only before completion, and ContinueCompletion lets a replacement model resume a
 * running cascade.
 */
namespace SelmeZa.UI.Controls.EraseMap;

/// <summary>
/// The crypto-erase timeline: a twinkling field while erasing, an accelerating clustered cascade last.
/// </summary>
public sealed class CryptoEraseMapModel : IEraseMapModel
{
    private const double TWINKLE_DEPTH = 0.32d;
    private const double TWINKLE_SHARPNESS = 6.0d;
    private const double TWINKLE_FADE_IN_SECONDS = 0.6d;
    private const double MIN_TWINKLE_PERIOD = 0.6d;
    private const double TWINKLE_PERIOD_SPREAD = 1.6d;

    /// <summary>
    /// Agitation replaces the twinkle over the last AGITATION_RANGE of cascade progress before a
    /// cell's threshold, with a pulse AGITATION_SPEEDUP times faster.
    /// </summary>
    private const double AGITATION_RANGE = 0.15d;
    private const double AGITATION_SPEEDUP = 2.857142857142857d;
    private const double AGITATION_SHARPNESS = 3.0d;
    private const double AGITATION_FLOOR = 0.15d;
    private const double AGITATION_DEPTH = 0.35d;

    /// <summary>
    /// Thresholds span [0, THRESHOLD_SPAN] and each fades over RIM, so the latest cell empties at
    /// 1.0, before the cascade's final value of 1 + RIM.
    /// </summary>
    private const double RIM = 0.1d;
    private const double THRESHOLD_SPAN = 1.0d - RIM;
    private const double TWO_PI = Math.PI * 2.0d;

    private readonly CryptoMapTuning __Tuning;
    private readonly double[] __Threshold;
    private readonly double[] __Phase;
    private readonly double[] __Period;

    /// <summary>
    /// __Now drives every wave; __CascadeTime counts only the seconds since completion began.
    /// </summary>
    private double __Now;
    private double __CascadeTime;
    private bool __IsCompleting;
    private bool __IsFinished;
    private bool __IsFrozen;

    public CryptoEraseMapModel(int columns, int rows, CryptoMapTuning tuning, Random random)
    {
        // Non-positive sizes still give one cell, so the arrays are never empty and index %
        // columns never divides by zero.
        columns = Math.Max(1, columns);
        rows = Math.Max(1, rows);

        __Tuning = tuning ?? new CryptoMapTuning();
        random ??= new Random();

        CellCount = columns * rows;
        __Threshold = new double[CellCount];
        __Phase = new double[CellCount];
        __Period = new double[CellCount];

        for (int index = 0; index < CellCount; index++)
        {
            __Phase[index] = random.NextDouble() * TWO_PI;
            __Period[index] = MIN_TWINKLE_PERIOD + (random.NextDouble() * TWINKLE_PERIOD_SPREAD);
        }

        FillThresholds(columns, random);
    }

    /// <inheritdoc cref="IEraseMapModel.CellCount" />
    public int CellCount { get; }

    /// <inheritdoc cref="IEraseMapModel.IsIndeterminate" />
    public bool IsIndeterminate { get; private set; }

    /// <inheritdoc cref="IEraseMapModel.IsStalled" />
    public bool IsStalled => false;

    /// <inheritdoc cref="IEraseMapModel.IsSettled" />
    public bool IsSettled => __IsFrozen || __IsFinished;

    /// <inheritdoc cref="IEraseMapModel.CompletionShare" />
    public double CompletionShare
    {
        get
        {
            if (__IsFinished)
                return 1.0;

            if (!__IsCompleting)
                return 0.0;

            return Math.Clamp(__CascadeTime / Math.Max(0.0001, __Tuning.CascadeTime), 0.0, 1.0);
        }
    }

    /// <inheritdoc cref="IEraseMapModel.FrontFraction" />
    public double? FrontFraction => null;

    /// <inheritdoc cref="IEraseMapModel.SetIndeterminate(bool)" />
    public void SetIndeterminate(bool isIndeterminate) => IsIndeterminate = isIndeterminate;

    /// <inheritdoc cref="IEraseMapModel.SetKnownProgress(double)" />
    public void SetKnownProgress(double fraction)
    {
    }

    /// <inheritdoc cref="IEraseMapModel.SnapToProgress(double, bool)" />
    public void SnapToProgress(double fraction, bool isUnderway)
    {
    }

    /// <inheritdoc cref="IEraseMapModel.Complete(bool)" />
    public void Complete(bool animate)
    {
        // A frozen model ignores every call; while already completing, only Complete(false) has an
        // effect, and it finishes at once.
        if (__IsFrozen || (__IsCompleting && animate))
            return;

        __IsCompleting = true;
        __IsFinished |= !animate;
    }

    /// <inheritdoc cref="IEraseMapModel.ContinueCompletion(IEraseMapModel)" />
    public void ContinueCompletion(IEraseMapModel previous)
    {
        // Only a crypto model that is mid-cascade is continued; copying its clocks resumes at the
        // same progress, while this model keeps its own thresholds, phases and periods.
        if (previous is not CryptoEraseMapModel crypto || !crypto.__IsCompleting || crypto.IsSettled)
            return;

        IsIndeterminate = crypto.IsIndeterminate;
        __Now = crypto.__Now;
        __CascadeTime = crypto.__CascadeTime;
        __IsCompleting = true;
        __IsFinished = false;
    }

    /// <inheritdoc cref="IEraseMapModel.Freeze" />
    public bool Freeze()
    {
        // Freezing is refused once completion has begun; a repeat call on a frozen model still
        // returns true.
        if (!__IsCompleting)
            __IsFrozen = true;

        return __IsFrozen;
    }

    /// <inheritdoc cref="IEraseMapModel.Advance(double)" />
    public void Advance(double seconds)
    {
        seconds = Math.Max(0, seconds);

        // Settled models stop their clocks, so a frozen grid keeps returning the same twinkle
        // levels.
        if (IsSettled)
            return;

        __Now += seconds;

        if (__IsCompleting)
        {
            __CascadeTime += seconds;
            __IsFinished = __CascadeTime >= __Tuning.CascadeTime;
        }
    }

    /// <inheritdoc cref="IEraseMapModel.GetCell(int)" />
    public EraseCell GetCell(int index)
    {
        if (__IsFinished)
            return __Empty;

        double twinkle = Twinkle(index);

        if (!__IsCompleting)
            return new EraseCell(EraseCellKind.Active, twinkle);

        double cascade = Cascade();

        double threshold = __Threshold[index];

        // Between threshold and threshold + RIM the level falls linearly from 1 to 0; threshold
        // 0.4 at cascade 0.45 gives 0.5.
        if (cascade >= threshold + RIM)
            return __Empty;

        if (cascade >= threshold)
            return new EraseCell(EraseCellKind.Fading, 1.0 - ((cascade - threshold) / RIM));

        // Agitation climbs from 0 to 1 as the cascade nears the threshold; threshold 0.5 at
        // cascade 0.44 gives 0.6, so the level is 0.4·twinkle + 0.6·(0.15 + 0.35·pulse).
        double agitation = Math.Max(0.0, 1.0 - ((threshold - cascade) / AGITATION_RANGE));
        double agitationPulse = Math.Pow(Wave(index, AGITATION_SPEEDUP), AGITATION_SHARPNESS);

        return new EraseCell(
            EraseCellKind.Active,
            (twinkle * (1.0 - agitation)) + (agitation * (AGITATION_FLOOR + (AGITATION_DEPTH * agitationPulse))));
    }

    private double Twinkle(int index)
    {
        // Twinkle ramps in over the clock's first TWINKLE_FADE_IN_SECONDS; raising the wave to
        // TWINKLE_SHARPNESS keeps most cells near zero with short peaks up to TWINKLE_DEPTH.
        double fading = Math.Min(1.0, __Now / TWINKLE_FADE_IN_SECONDS);
        double pulse = Math.Pow(Wave(index, 1.0), TWINKLE_SHARPNESS);
        return fading * TWINKLE_DEPTH * pulse;
    }

    /// <summary>
    /// A 0 to 1 sine per cell, repeating every __Period / speedup seconds from that cell's phase.
    /// </summary>
    private double Wave(int index, double speedup) =>
        0.5 + (0.5 * Math.Sin((__Now * TWO_PI * speedup / __Period[index]) + __Phase[index]));

    /// <summary>
    /// The shared cascade clock through the tuned easing.
    /// </summary>
    private double Cascade()
    {
        // Eases progress x as (2^(k·x) − 1)/(2^k − 1); with the default k = 6, half the cascade
        // time gives about 0.111, so most cells go in a late rush, and k ≤ 0 stays linear.
        double linear = Math.Clamp(__CascadeTime / Math.Max(0.0001, __Tuning.CascadeTime), 0.0, 1.0);
        double curve = __Tuning.Steepness;
        double visible = curve > 0.0
            ? (Math.Pow(2.0, curve * linear) - 1.0) / (Math.Pow(2.0, curve) - 1.0)
            : linear;
        return visible * (1.0d + RIM);
    }

    private void FillThresholds(int columns, Random random)
    {
        // Lattice nodes lie SpotCells apart, so patches are about that wide; the two extra node
        // columns and rows keep SmoothNoise's column + 1 and row + 1 reads in range.
        double spot = Math.Max(1.0, __Tuning.SpotCells);
        int rows = CellCount / columns;
        int nodeColumns = (int)Math.Ceiling(columns / spot) + 2;
        int nodeRows = (int)Math.Ceiling(rows / spot) + 2;
        var nodes = new double[nodeColumns * nodeRows];

        for (int node = 0; node < nodes.Length; node++)
            nodes[node] = random.NextDouble();

        for (int index = 0; index < CellCount; index++)
            __Threshold[index] = SmoothNoise(nodes, nodeColumns, (index % columns) / spot, (index / columns) / spot);

        Normalize(__Threshold, 1.0);

        // Mixes smooth noise with per-cell randomness by the clamped Clustering share, then
        // rescales so the earliest cell sits at 0 and the latest at THRESHOLD_SPAN.
        double clustering = Math.Clamp(__Tuning.Clustering, 0.0, 1.0);

        for (int index = 0; index < CellCount; index++)
            __Threshold[index] = (__Threshold[index] * clustering) + (random.NextDouble() * (1.0 - clustering));

        Normalize(__Threshold, THRESHOLD_SPAN);
    }

    /// <summary>
    /// Smooth value noise: random nodes blended with a smoothstep curve.
    /// </summary>
    private static double SmoothNoise(double[] nodes, int nodeColumns, double x, double y)
    {
        int column = (int)x;
        int row = (int)y;
        double Node(int dx, int dy) => nodes[((row + dy) * nodeColumns) + column + dx];

        double share = Smooth(x - column);
        double rise = Smooth(y - row);

        double top = Node(0, 0) + ((Node(1, 0) - Node(0, 0)) * share);
        double bottom = Node(0, 1) + ((Node(1, 1) - Node(0, 1)) * share);

        return top + ((bottom - top) * rise);
    }

    /// <summary>
    /// Smoothstep 3s² − 2s³: 0.25 becomes 0.15625, 0.5 stays 0.5, and both ends meet with zero
    /// slope.
    /// </summary>
    private static double Smooth(double share) => share * share * (3.0 - (2.0 * share));

    private static void Normalize(double[] values, double span)
    {
        double min = double.MaxValue;
        double max = double.MinValue;

        foreach (double value in values)
        {
            min = Math.Min(min, value);
            max = Math.Max(max, value);
        }

        // Equal values, as in a one-cell grid, leave no range and all become 0.
        double range = max - min;

        for (int index = 0; index < values.Length; index++)
            values[index] = range > 0.0 ? (((values[index] - min) / range) * span) : 0.0;
    }

    private static readonly EraseCell __Empty = new(EraseCellKind.Empty, 0.0);
}
