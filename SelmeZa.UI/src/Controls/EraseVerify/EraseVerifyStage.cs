namespace SelmeZa.UI.Controls.EraseVerify;

/// <summary>
/// The pass position, surfaced over the map as a small pill.
/// </summary>
public enum EraseVerifyStage
{
    /// <summary>
    /// Passes in the order the pill shows them.
    /// </summary>
    Before,
    Erase,
    After,
    Done
}
