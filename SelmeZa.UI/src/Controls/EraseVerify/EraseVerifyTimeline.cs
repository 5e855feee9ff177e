/*
 * Computes each frame of a fixed 9.8-second animation from the clock alone. Ten markers on a
 * 46-cell strip are signed one by one, a pulsing front then erases the strip, and the markers are
 * scanned and checked in turn. Nothing is kept between calls, so any instant can be shown in any
 * order.
 */
namespace SelmeZa.UI.Controls.EraseVerify;

public static class EraseVerifyTimeline
{
    public const int CELL_COUNT = 46;
    public const int MARKER_COUNT = 10;

    private const double SIGN_START = 0.4d;
    private const double MARKER_STEP = 0.3d;
    private const double ERASE_START = 3.7d;
    private const double ERASE_END = 6.0d;
    private const double VERIFY_START = 6.4d;
    private const double VERIFY_END = 9.4d;
    private const double VERIFIED_DELAY = 0.15d;
    private const double STAGE_LEAD = 0.15d;
    private const double VERIFY_LEAD = 0.1d;
    private const double FRONT_WIDTH = 8.0d;
    private const double FRONT_EDGE_SLOPE = 1.4d;
    private const double PULSE_PERIOD = 2.6d;
    private const double PULSE_DEPTH = 0.58d;
    private const double PULSE_PHASE_STEP = 2.4d;

    public const double DURATION_SECONDS = 9.8;

    /// <summary>
    /// Spreads the markers evenly from cell 0 to cell 45; marker 3 lands on cell 15.
    /// </summary>
    public static int MarkerCell(int marker) => (int)Math.Round(marker * (CELL_COUNT - 1) / (double)(MARKER_COUNT - 1));

    /// <summary>
    /// Evaluates the strip at one instant of the animation clock, derived from absolute time.
    /// </summary>
    public static EraseVerifyFrame At(double seconds)
    {
        double t = Math.Clamp(seconds, 0.0, DURATION_SECONDS);
        double share = Math.Clamp((t - ERASE_START) / (ERASE_END - ERASE_START), 0.0, 1.0);
        // The front travels FRONT_WIDTH past the last cell so its wake has also cleared cell 45
        // when the erase ends.
        double front = share * (CELL_COUNT + FRONT_WIDTH);
        // Gives the marker whose 0.3 s verify slot contains t, for example 2 at t = 7.1, and -1
        // outside the verify window.
        int scanned = t >= VERIFY_START && t < VERIFY_END ? (int)((t - VERIFY_START) / MARKER_STEP) : -1;

        EraseVerifyCell[] eraseCells = new EraseVerifyCell[CELL_COUNT];
        for (int cell = 0; cell < CELL_COUNT; cell++)
            eraseCells[cell] = SweptCell(cell, front - cell, share, t);

        for (int marker = 0; marker < MARKER_COUNT; marker++)
        {
            int cell = MarkerCell(marker);
            bool signed = t >= SIGN_START + (marker * MARKER_STEP);
            // A marker shows Scanned only for the first VERIFIED_DELAY of its slot, then Checked;
            // the signed look replaces only Data, so a swept or empty marker cell keeps the erase
            // look.
            if (t >= VERIFY_START + (marker * MARKER_STEP) + VERIFIED_DELAY)
                eraseCells[cell] = new EraseVerifyCell(EraseVerifyCellKind.Checked, 0.0);
            else if (marker == scanned)
                eraseCells[cell] = new EraseVerifyCell(EraseVerifyCellKind.Scanned, 0.0);
            else if (signed && eraseCells[cell].Kind == EraseVerifyCellKind.Data)
                eraseCells[cell] = new EraseVerifyCell(EraseVerifyCellKind.Marked, 0.0);
        }

        double erasePercent = share * 100.0;
        // During signing the tag follows the marker being signed and the count rises by one per
        // MARKER_STEP up to ten; before and after that the tag points at the last marker.
        if (t < ERASE_START - STAGE_LEAD)
        {
            int signingMarker = t >= SIGN_START && t < SIGN_START + (MARKER_COUNT * MARKER_STEP)
                ? (int)((t - SIGN_START) / MARKER_STEP)
                : -1;
            int signed = t < SIGN_START
                ? 0
                : Math.Min(MARKER_COUNT, (int)((t - SIGN_START) / MARKER_STEP) + 1);
            return new EraseVerifyFrame(
                EraseVerifyStage.Before,
                eraseCells,
                signingMarker < 0 ? EraseVerifyTagKind.Signature : EraseVerifyTagKind.Signature,
                signingMarker < 0 ? MARKER_COUNT - 1 : signingMarker,
                signed,
                0.0);
        }

        // The erase stage starts STAGE_LEAD before the sweep, so its percentage reads 0 for the
        // first 0.15 s.
        if (t < VERIFY_START - VERIFY_LEAD)
            return new EraseVerifyFrame(EraseVerifyStage.Erase, eraseCells, EraseVerifyTagKind.None, 0, MARKER_COUNT, erasePercent);

        if (t < DURATION_SECONDS - 0.3)
        {
            // Outside the scan slots, including the 0.1 s before verification, the last marker is
            // reported with a count of ten.
            int verifiedMarker = Math.Clamp(scanned < 0 ? MARKER_COUNT - 1 : scanned, 0, MARKER_COUNT - 1);
            return new EraseVerifyFrame(EraseVerifyStage.After, eraseCells, EraseVerifyTagKind.Zeros, verifiedMarker, verifiedMarker + 1, 100.0);
        }

        return new EraseVerifyFrame(EraseVerifyStage.Done, eraseCells, EraseVerifyTagKind.None, 0, MARKER_COUNT, 100.0);
    }

    private static EraseVerifyCell SweptCell(int cell, double behind, double eraseShare, double t)
    {
        // behind is how far the front has passed this cell: a cell not yet reached stays Data, and
        // one the whole wake has passed is Empty.
        if (eraseShare <= 0.0 || behind <= 0.0)
            return new EraseVerifyCell(EraseVerifyCellKind.Data, 0.0);
        if (behind >= FRONT_WIDTH)
            return new EraseVerifyCell(EraseVerifyCellKind.Empty, 0.0);

        double position = behind / FRONT_WIDTH;
        // The level peaks at 1 mid-wake and falls to 0.3 at the edges (behind 0.8 gives 0.44); the
        // pulse scales it between 0.42 and 1, offset by 2.4 radians per cell.
        double envelope = Math.Min(1.0, 1.0 - Math.Abs(position - 0.5) * FRONT_EDGE_SLOPE);
        double pulse = (1.0 - PULSE_DEPTH) + PULSE_DEPTH * (0.5 + 0.5 * Math.Sin((t * (2.0 * Math.PI / PULSE_PERIOD)) + (cell * PULSE_PHASE_STEP)));
        return new EraseVerifyCell(EraseVerifyCellKind.Sweep, Math.Max(0.0, envelope * pulse));
    }
}
