namespace SelmeZa.UI.Controls.EraseMap;

/// <summary>The animation state of one erase-map overlay: a determinate front following the reported
/// progress, or an indeterminate band sweeping across the cells.</summary>
/// <remarks>
/// <para>
/// Known progress moves the front's target: the front eases toward the known fraction plus the
/// reported pace's lead (see <see cref="EraseProgressPace" />), always stopping short of the end. A
/// lower fraction, as from a retried pass, moves the front back to it at once. A lead-in queue eases
/// in ahead of the start, so the first cells fade in along a band instead of snapping.
/// </para>
/// <para>
/// The front is a gradient band of <see cref="EraseMapTuning.FrontWidth" />, widened while the
/// lead-in queue reaches further back: behind it the cells are erased, ahead of it the data is
/// untouched, and the cells within it pulse. The cells of a line sit along a wave, so the edge is
/// not straight.
/// </para>
/// <para>
/// Completion – explicit via <see cref="Complete" />, taken over from another instance via
/// <see cref="ContinueCompletion" />, or once the fraction reaches 1 – eases a determinate front
/// past the right edge; an indeterminate band speeds up and leaves the map without refilling it.
/// </para>
/// <para>
/// Freezing settles the animation at once unless a completion is under way, and
/// <see cref="IsSettled" /> reports the end, the cells being cleared by the caller then.
/// </para>
/// </remarks>
public sealed class EraseMapModel : IEraseMapModel
{
    //The front never runs to the end on its own – the last step waits for the report that
    //completes the operation.
    private const double MAX_RUNNING_FRACTION = 0.99;

    //How far beyond the exit point the front is eased, so it visibly leaves the map.
    private const double EXIT_OVERSHOOT_CELLS = 4;

    //The band's level is not a linear gradient, rather something steeper toward its ends.
    private const double FRONT_EDGE_SLOPE = 1.4;

    //The sweep's refill phase: every cell refills at its own moment within the phase.
    private const double REFILL_MAX_DELAY_SECONDS = 0.42;
    private const double REFILL_FADE_SECONDS = 0.6;
    private const double REFILL_TOTAL_SECONDS = 1.06;

    //The wall-clock time over which a completing sweep ramps up to its boosted speed.
    private const double SWEEP_BOOST_RAMP_SECONDS = 1.2;
    //The extra speed a completing sweep gains over its final band, heading off the right edge.
    private const double COMPLETION_TAIL_BOOST = 2.5;

    //The wave's middle and the shares of its long and short parts, as fractions of the spread.
    private const double WAVE_MIDDLE = 0.5;
    private const double WAVE_LONG_SHARE = 0.32;
    private const double WAVE_SHORT_SHARE = 0.18;
    //Periods, in cells along a line.
    private const double WAVE_LONG_PERIOD = 19;
    private const double WAVE_SHORT_PERIOD = 8;

    //The lead-in queue spans this many lines, but never more than this share of all cells.
    private const int START_BAND_LINES = 2;
    private const double MAX_LEAD_IN_SHARE = 0.05;
    //The cells within the band keep at least this share of their level.
    private const double MIN_EDGE_LEVEL = 0.45;



    //FIELDS ====================================================

    private readonly int __Columns;
    private readonly int __Rows;
    private readonly int __LineLength;
    private readonly EraseMapTuning __Tuning;
    private readonly System.Random __Random;

    //Per cell, the sweep order (row by row, or column by column when filling by columns).
    private readonly int[] __Rank;
    //Per place along a line, the wave's offset from the line's start - and per cell, how far its
    //position is moved off its rank by that offset.
    private readonly double[] __WaveOffset;
    private readonly double[] __Jitter;
    private readonly double[] __Phase;
    private readonly double[] __RefillDelay;



    //the fraction of the pass already known complete
    private double __Known;
    //where the displayed front is - left of it erased, right of it untouched
    private double __Displayed;
    //the easing's internal speed state, per the SmoothDamp convention
    private double __Velocity;
    //the lead-in queue ahead of the write position, and its easing speed state
    private double __LeadIn;
    private double __LeadInVelocity;
    //the model's clock
    private double __Now;

    private readonly EraseProgressPace __Pace = new();

    //sweep state: the phase, the time spent in it and the band's head along the sweep order
    private SweepPhase __SweepPhase;
    private double __PhaseTime;
    private double __WaveHead;
    //the completion animation: its clock, where it started, whether it is under way and whether a
    //sweep has finished its last pass
    private double __CompletionTime;
    private double __CompletionStart;
    private bool __IsCompleting;
    private bool __IsSweepFinished;

    private bool __IsFrozen;
    
    
    
    //STATE ====================================================

    public EraseMapModel(int columns, int rows, bool fillByColumns, EraseMapTuning tuning, System.Random random)
    {
        __Columns = System.Math.Max(1, columns);
        __Rows = System.Math.Max(1, rows);
        __Tuning = tuning ?? new EraseMapTuning();
        __Random = random ?? new System.Random();

        __LineLength = fillByColumns ? __Rows : __Columns;
        CellCount = __Columns * __Rows;
        __Rank = new int[CellCount];
        __WaveOffset = new double[__LineLength];
        __Jitter = new double[CellCount];
        __Phase = new double[CellCount];
        __RefillDelay = new double[CellCount];
        for (var i = 0; i < CellCount; i++)
        {
            //the sweep (and refill) order: row by row, or column by column when filling by columns
            __Rank[i] = fillByColumns ? (i % __Columns) * __Rows + (i / __Columns) : i;
            __Phase[i] = __Random.NextDouble() * System.Math.Tau;
        }

        ReseedJitter();
    }

    public int CellCount { get; }
    
    
    public bool IsIndeterminate { get; private set; }
    /// <summary>Whether reports of a determinate front have been overdue for the configured stall intervals.</summary>
    public bool IsStalled { get; private set; }

    /// <summary>Where the current animation is - for the host's CPU throttling only, never for content.</summary>
    public double DisplayedFraction => __Displayed;
    
    /// <summary>Whether the front has given the map up - a determinate front left the right edge, a
    /// sweep finished its last pass while completing, or the host froze - so the host clears the
    /// cells then.</summary>
    public bool IsSettled =>
        __IsFrozen ||
        (IsIndeterminate ? __IsSweepFinished : HasExited);

    //the front is off the map for good - Complete without animation jumps straight there
    private bool HasExited => __Known >= 1 && __Displayed >= ExitFraction;

    //where the front leaves the map: a pure function of the tuning and the map size
    private double ExitFraction => 1 + (__Tuning.FrontSpread + __Tuning.FrontWidth) / CellCount;
    /// <summary>
    /// The target lies past the exit point, so the easing crosses ExitFraction at speed instead of
    /// creeping up on it, and HasExited turns true.
    /// </summary>
    private double ExitTarget => ExitFraction + EXIT_OVERSHOOT_CELLS / CellCount;
    
    /// <summary>Where a sweep pass's band has fully left the right edge and its refill starts: the
    /// band (FrontWidth) behind its own swell (FrontSpread) behind the right edge.</summary>
    private double SweepEnd => CellCount + __Tuning.FrontSpread + __Tuning.FrontWidth;

    //the lead-in queue's length: a couple of lines, never more than a small share of all cells
    private double LeadInCells => System.Math.Min(START_BAND_LINES * __LineLength, CellCount * MAX_LEAD_IN_SHARE);

    /// <summary>How far along the completion animation is, from its start (0) to the cells having
    /// left the map (1).</summary>
    public double CompletionShare =>
        !__IsCompleting ? 0 :
        IsSettled ? 1 :
        IsIndeterminate ? Share(__WaveHead, __CompletionStart, SweepEnd) :
        Share(__Displayed, __CompletionStart, ExitFraction);

    /// <summary>Where a running determinate front is; null otherwise.</summary>
    public double? FrontFraction => !IsIndeterminate && !__IsCompleting && __Known < 1 ? __Displayed : null;

    /// <summary>How far the animation is between two positions it moves between.</summary>
    private static double Share(double value, double start, double end) =>
        !(end > start) ? 1 : System.Math.Clamp((value - start) / (end - start), 0, 1);
    
    
    //SET STATE ================================================




    public void SetIndeterminate(bool isIndeterminate)
    {
        // A completion under way keeps its kind, so its animation is not cut.
        if (IsIndeterminate == isIndeterminate || __IsCompleting || __IsFrozen)
        {
            return;
        }

        IsIndeterminate = isIndeterminate;
        IsStalled = false;
        __SweepPhase = SweepPhase.Sweep;
        __PhaseTime = 0;
        __WaveHead = 0;
        ReseedJitter();
    }

    public void Complete(bool animate)
    {
        // A repeated animated Complete is ignored, but one without animation still settles a
        // completion that is already running.
        if (__IsFrozen || (__IsCompleting && animate))
        {
            return;
        }

        __IsCompleting = true;
        // The fraction reaching 1 switches AdvanceFront over to the exit easing.
        SetKnownProgress(1);

        if (!animate)
        {
            // Without animation the front jumps straight past the exit and a sweep counts as
            // finished, so IsSettled turns true at once.
            __Displayed = ExitFraction;
            __IsSweepFinished = true;
            return;
        }

        //a completion arriving while the sweep holds or refills restarts a full pass from the left edge
        if (IsIndeterminate && __SweepPhase != SweepPhase.Sweep)
        {
            __SweepPhase = SweepPhase.Sweep;
            __PhaseTime = 0;
            __WaveHead = 0;
            ReseedJitter();
        }
        
        // CompletionShare measures progress from this point, so it starts at 0 wherever the
        // completion began.
        __CompletionStart = IsIndeterminate ? __WaveHead : __Displayed;
        //nothing lags behind a finished operation, so completion replaces the pacing
    }



    /// <summary>Takes over a running completion from the animation that was showing when the kind
    /// changed, instead of replaying completion from the left edge: it continues from where the old
    /// one was, with the old one's clock.</summary>
    public void ContinueCompletion(IEraseMapModel previous)
    {
        if (previous is not EraseMapModel old || !old.__IsCompleting || old.IsSettled)
        {
            return;
        }

        IsIndeterminate = old.IsIndeterminate;
        IsStalled = false;
        __IsCompleting = true;
        __IsSweepFinished = false;
        __Known = 1;
        __Now = old.__Now;
        // Carrying the old completion clock keeps the boost ramp and the remaining completion time
        // going on instead of restarting them.
        __CompletionTime = old.__CompletionTime;
        //the queue is this map's own full lead-in
        __LeadIn = LeadInCells;
        __LeadInVelocity = 0;

        if (IsIndeterminate)
        {
            //positions scale by the travel ratio (grids of different sizes)
            var travel = SweepEnd / old.SweepEnd;
            __SweepPhase = old.__SweepPhase;
            __PhaseTime = old.__PhaseTime;
            __WaveHead = old.__WaveHead * travel;
            __CompletionStart = old.__CompletionStart * travel;
            return;
        }

        //the front's positions carry over, the part past the whole scaled to this map's exit
        __Displayed = FrontFrom(old, old.__Displayed);
        __Velocity = old.__Velocity;
        __CompletionStart = FrontFrom(old, old.__CompletionStart);
    }

    /// <summary>Where the front of the old animation sits on this map - fractions up to the whole
    /// keep their value, anything past it is the front leaving the map, scaled to this map's exit.</summary>
    private double FrontFrom(EraseMapModel old, double fraction) =>
        fraction <= 1 ? fraction : 1 + (fraction - 1) / (old.ExitFraction - 1) * (ExitFraction - 1);

    /// <summary>Settles the animation at once, unless a completion is already under way; returns
    /// whether the animation is frozen.</summary>
    public bool Freeze()
    {
        //a completion already underway runs to its end
        if (!__IsCompleting)
        {
            __IsFrozen = true;
        }
        return __IsFrozen;
    }

    public void SetKnownProgress(double fraction)
    {
        // Values outside 0 to 1 are clamped, so 1.2 counts as complete.
        fraction = System.Math.Clamp(fraction, 0, 1);
        // An equal report changes nothing and leaves the stall state as it was.
        if (fraction == __Known)
        {
            return;
        }

        // A completion under way is not moved back by a late, lower report.
        if (__IsCompleting && fraction < __Known)
        {
            return;
        }

        //a lower fraction (a retried pass) moves the front back to it at once
        if (fraction < __Known)
        {
            __Displayed = fraction;
            __Velocity = 0;
        }

        // A drop reports a negative step to the pace; the front has already been moved back above.
        __Pace.Report(__Now, fraction - __Known);
        __Known = fraction;
        IsStalled = false;
    }

    /// <summary>Moves the front (and the lead-in queue) to where progress is, without easing - a host
    /// that swaps the value source uses it so the animation does not restart from zero for what is
    /// done already.</summary>
    public void SnapToProgress(double fraction, bool isUnderway)
    {
        //a completion already underway jumping back, or a frozen animation, would make no sense
        if (__IsCompleting || __IsFrozen)
        {
            return;
        }

        __Known = System.Math.Clamp(fraction, 0, 1);
        // A known value of 1 jumps the front straight past the exit; anything less stays below
        // MAX_RUNNING_FRACTION like a running front.
        __Displayed = __Known >= 1 ? ExitFraction : System.Math.Min(__Known, MAX_RUNNING_FRACTION);
        __Velocity = 0;
        //an operation already underway has its lead-in behind it
        if (isUnderway || __Known > 0)
        {
            __LeadIn = LeadInCells;
            __LeadInVelocity = 0;
        }

        // Restarting the pace keeps the jump from being read as a burst of progress that would
        // make the front run ahead.
        __Pace.Restart(__Now);
        IsStalled = false;
    }
    
    /// <summary>Advances the animation by the elapsed seconds.</summary>
    public void Advance(double seconds)
    {
        seconds = System.Math.Max(0, seconds);
        // A settled model stops its clock too, so the pulse no longer changes.
        if (IsSettled)
        {
            return;
        }

        __Now += seconds;
        if (IsIndeterminate)
        {
            AdvanceSweep(seconds);
        }
        else
        {
            AdvanceFront(seconds);
        }
    }

    /// <summary>The appearance of the cell at the index, as of the animation's current state.</summary>
    public EraseCell GetCell(int index)
    {
        if (IsIndeterminate)
        {
            if (__IsSweepFinished)
            {
                return new EraseCell(EraseCellKind.Empty, 0);
            }
            
            return __SweepPhase == SweepPhase.Refill
                ? GetRefillCell(index)
                : GetBandCell(index, __WaveHead, __Tuning.FrontWidth);
        }

        //off the right edge there is nothing left to show
        if (HasExited)
        {
            return new EraseCell(EraseCellKind.Empty, 0);
        }
        
        //the head is where the displayed front is, but never before the lead-in queue, and the band
        //is at least as wide as the queue still reaching behind it
        var head = __Displayed * CellCount;
        // A head held at least at the lead-in keeps the first cells fading in along the queue
        // instead of snapping when progress starts at 0.
        return GetBandCell(index, System.Math.Max(head, __LeadIn), FrontWidthAt(head));
    }

    /// <summary>The spread at a head: FrontWidth, or a longer queue when the queue reaches further
    /// back than the band.</summary>
    private double FrontWidthAt(double head) =>
        System.Math.Max(__Tuning.FrontWidth, __LeadIn - System.Math.Max(0, head - __LeadIn));
    
    
    
    //PRIVATE ==================================================
    
    /// <summary>Moves the determinate front toward what is known plus the pace's lead and eases the
    /// lead-in queue in; once everything is known the front leaves the map on the right.</summary>
    private void AdvanceFront(double seconds)
    {
        // A completed operation is never reported as stalled.
        IsStalled = __Known < 1 && __Pace.IsOverdue(__Now, __Tuning.StallIntervals);
        __LeadIn = SmoothDamp.Step(__LeadIn, LeadInCells, ref __LeadInVelocity, __Tuning.CatchUpTime, seconds);

        //while completing the front overshoots off the right edge
        if (__Known >= 1)
        {
            __Displayed = SmoothDamp.Step(__Displayed, ExitTarget, ref __Velocity, __Tuning.CompletionTime, seconds);
            return;
        }

        //underway the front runs ahead of the known fraction by the pace's lead, never quite to the end
        var target = System.Math.Min(MAX_RUNNING_FRACTION, __Known + __Pace.LeadAt(__Now, __Tuning.ExtrapolationLimit));
        __Displayed = SmoothDamp.Step(__Displayed, target, ref __Velocity, __Tuning.CatchUpTime, seconds);
    }

    /// <summary>The indeterminate wave: the band sweeps across the map, holds, then refills cell by
    /// cell over a random delay.</summary>
    /// <remarks>
    /// While completing the band speeds up over a short ramp and again over its final band heading
    /// off the right edge, and the map is left empty instead of being refilled.
    /// </remarks>
    private void AdvanceSweep(double seconds)
    {
        __PhaseTime += seconds;

        var sweepSeconds = seconds;
        if (__IsCompleting)
        {
            __CompletionTime += seconds;
            //the speed ramps up smoothly from the start of the completion to the configured boost
            var p = System.Math.Min(1.0, __CompletionTime / SWEEP_BOOST_RAMP_SECONDS);
            // Smoothstep: 0 at p = 0, 1 at p = 1, with zero slope at both ends. At p = 0.5 it
            // gives 0.5.
            var ease = p * p * (3 - 2 * p);
            sweepSeconds = seconds * (1 + (__Tuning.CompletionSweepBoost - 1) * ease);

            //over its final band the sweep speeds up further, until the band has left the right edge
            var share = System.Math.Clamp((__WaveHead - (CellCount - __Tuning.FrontWidth)) / (__Tuning.FrontWidth + __Tuning.FrontSpread), 0, 1);
            sweepSeconds *= 1 + (COMPLETION_TAIL_BOOST - 1) * share * share * (3 - 2 * share);
        }

        switch (__SweepPhase)
        {
            case SweepPhase.Sweep:
                __WaveHead += SweepAdvance(sweepSeconds, seconds);
                // The head must pass SweepEnd, not the cell count, because the wave puts cells up
                // to FrontSpread past their rank.
                if (__WaveHead > SweepEnd)
                {
                    //while completing the last pass leaves the map empty - nothing left to refill
                    __IsSweepFinished = __IsCompleting;
                    __SweepPhase = SweepPhase.Hold;
                    __PhaseTime = 0;
                    break;
                }

                break;

            case SweepPhase.Hold:
                if (__PhaseTime > __Tuning.SweepPause)
                {
                    //every cell draws its own refill delay
                    __SweepPhase = SweepPhase.Refill;
                    __PhaseTime = 0;
                    for (var i = 0; i < CellCount; i++)
                    {
                        __RefillDelay[i] = __Random.NextDouble() * REFILL_MAX_DELAY_SECONDS;
                    }
                }

                break;

            default:
                // The last cell starts refilling no later than 0.42 s in and fades over 0.6 s, so
                // every cell is back to data by 1.06 s.
                if (__PhaseTime > REFILL_TOTAL_SECONDS)
                {
                    __SweepPhase = SweepPhase.Sweep;
                    __PhaseTime = 0;
                    __WaveHead = 0;
                    ReseedJitter();
                }

                break;
        }
    }

    /// <summary>How far the head moves: at the configured speed, and while completing at least fast
    /// enough to cover the rest of its travel within the remaining completion time.</summary>
    private double SweepAdvance(double sweepSeconds, double elapsed)
    {
        // Speed is given in columns, so it is scaled by the rows. Example: 2 columns per second on
        // 16 rows moves the head 32 cells per second.
        var normal = __Tuning.SweepColumnsPerSecond * __Rows * sweepSeconds;
        if (!__IsCompleting)
        {
            return normal;
        }

        //the reach is exactly what is left of the head's travel
        var reach = SweepEnd - __WaveHead;
        //the time left, never shorter than the step itself
        var time = System.Math.Max(elapsed, __Tuning.CompletionSweepMaxTime - __CompletionTime);
        // Reach times elapsed over the time left covers the rest in equal steps. Example: 300
        // cells left, 0.5 s left and a 0.02 s step give 12 cells this step. A time already run out
        // uses the step itself, so the head covers all its reach in one step.
        var boosted = time > 0 ? reach * elapsed / time : 0;
        return System.Math.Max(normal, boosted);
    }

    /// <summary>How one cell looks with the band's head at the position: erased well behind the
    /// head, untouched at or ahead of it, and graded within the band's width in between.</summary>
    private EraseCell GetBandCell(int index, double head, double width)
    {
        //the cell's position along the sweep: its rank moved by the wave
        var y = __Rank[index] + __Jitter[index];

        //behind the band entirely - erased
        if (y < head - width)
        {
            return new EraseCell(EraseCellKind.Empty, 0);
        }

        //at or ahead of the head - the untouched data
        if (y >= head)
        {
            return new EraseCell(EraseCellKind.Data, 0);
        }

        //band part: the level falls off toward both ends of the band, and a continuous pulse adds
        //an overall twinkle
        var behind = head - y;
        var t = behind / width;
        // The level peaks in the band's middle and drops toward both ends, with a floor of 0.45.
        // Example: t = 0.1 gives 1 - 0.4 * 1.4 = 0.44, raised to 0.45.
        var edge = System.Math.Max(MIN_EDGE_LEVEL, System.Math.Min(1, 1 - System.Math.Abs(t - .5) * FRONT_EDGE_SLOPE));
        // The pulse swings between 1 - PulseDepth and 1, and each cell's own phase keeps the cells
        // from pulsing together.
        var pulse = 1 - __Tuning.PulseDepth + __Tuning.PulseDepth * (.5 + .5 * System.Math.Sin(__Now * (System.Math.Tau / __Tuning.PulsePeriod) + __Phase[index]));
        return new EraseCell(EraseCellKind.Active, System.Math.Max(0, edge * pulse));
    }

    private EraseCell GetRefillCell(int index)
    {
        // Each cell waits for its own delay, then fades in over 0.6 s along a smoothstep. At a
        // level of 1 it is shown as plain data.
        var raw = System.Math.Clamp((__PhaseTime - __RefillDelay[index]) / REFILL_FADE_SECONDS, 0, 1);
        var progress = raw * raw * (3 - 2 * raw);
        return progress < 1 ? new EraseCell(EraseCellKind.Refill, progress) : new EraseCell(EraseCellKind.Data, 0);
    }

    /// <summary>Draws a new wave along the lines: every cell's position becomes its line's start plus
    /// the wave's offset at its place within the line, so the front's edge is wavy and the same
    /// shape on every line.</summary>
    private void ReseedJitter()
    {
        var long0 = __Random.NextDouble() * System.Math.Tau;
        var short0 = __Random.NextDouble() * System.Math.Tau;
        for (var line = 0; line < __LineLength; line++)
        {
            //two waves along the line: a long soft one and a shorter one adding local bulges and hollows
            var wave = WAVE_LONG_SHARE * System.Math.Sin(line * System.Math.Tau / WAVE_LONG_PERIOD + long0)
                       + WAVE_SHORT_SHARE * System.Math.Sin(line * System.Math.Tau / WAVE_SHORT_PERIOD + short0);
            // The offset is FrontSpread times a value within 0.5 ± (0.32 + 0.18), which is 0 to 1,
            // so every cell stays within FrontSpread of its line's start and SweepEnd and
            // ExitFraction cover the whole swell.
            __WaveOffset[line] = __Tuning.FrontSpread * (.5 + wave);
        }

        for (var index = 0; index < CellCount; index++)
        {
            //the cell's place within its line, replaced by the wave's offset there
            var place = __Rank[index] % __LineLength;
            // The jitter swaps the cell's place within its line for the wave's offset there, so
            // its position becomes line start plus offset. Example: with a line length of 20 and
            // rank 47, place is 7; a wave offset of 3.2 gives a jitter of -3.8 and a position of
            // 43.2.
            __Jitter[index] = __WaveOffset[place] - place;
        }
    }

    //the indeterminate animation's phases
    private enum SweepPhase
    {
        Sweep = 0,
        Hold = 1,
        Refill = 2,
    }
}
