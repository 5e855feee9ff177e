namespace SelmeZa.UI.Controls.EraseVerify;

/// <summary>
/// How each cell of the verify map is drawn during the verify pass.
/// </summary>
public enum EraseVerifyCellKind
{
    /// <summary>A swept cell flipped fully to the sweep color.</summary>
    Data,

    /// <summary>A swept cell blanked by the sweep - empty-surface mark.</summary>
    Empty,

    /// <summary>The sweeping verifier's cell right now.</summary>
    Sweep,

    /// <summary>A landmark-anchored cell in the verify pass (overlaid tag marks).</summary>
    Marked,

    /// <summary>A contiguous tail run logged as a single batched re-read.</summary>
    Scanned,

    /// <summary>Settled as verified - the steady settled look of a successful sweep.</summary>
    Checked
}
