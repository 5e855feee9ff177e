namespace SelmeZa.UI.Controls.EraseMap;

/// <summary>
/// The contract of <see cref="EraseMap"/>'s model, so a view can be written and compiled against
/// exactly this surface without seeing internal types.
/// </summary>
public interface IEraseMapModel
{
    /// <summary>
    /// Number of cells that GetCell can be asked for.
    /// </summary>
    int CellCount { get; }

    /// <summary>
    /// Point-in-time read flags.
    /// </summary>
    bool IsIndeterminate { get; }
    bool IsStalled { get; }
    bool IsSettled { get; }

    /// <summary>
    /// Share of the map that counts as complete.
    /// </summary>
    double CompletionShare { get; }

    /// <summary>
    /// <c>null</c> while indeterminate.
    /// </summary>
    System.Nullable<double> FrontFraction { get; }

    /// <summary>
    /// Drops the map out of / back into indeterminate.
    /// </summary>
    void SetIndeterminate(bool isIndeterminate);

    /// <summary>
    /// Steers toward a known fraction.
    /// </summary>
    void SetKnownProgress(double fraction);

    /// <summary>
    /// Repaints the settled picture against a fraction, resuming the front.
    /// </summary>
    void SnapToProgress(double fraction, bool isUnderway);

    /// <summary>
    /// Pins the whole map at the erased payload.
    /// </summary>
    void Complete(bool animate);

    /// <summary>
    /// Continues the completion started by a previous model.
    /// </summary>
    void ContinueCompletion(IEraseMapModel previous);
    /// <summary>
    /// Returns a bool so callers can tell whether the freeze took effect.
    /// </summary>
    bool Freeze();
    /// <summary>
    /// Index is expected to lie in the range from zero to below CellCount.
    /// </summary>
    EraseCell GetCell(int index);
    /// <summary>
    /// Moves the animation forward by the given elapsed time in seconds.
    /// </summary>
    void Advance(double seconds);
}
