namespace SelmeZa.UI.Controls.EraseMap;

/// <summary>
/// How each cell of the erase map is drawn. Only Refill cells show a finished cell going through
/// another pass.
/// </summary>
public enum EraseCellKind
{
    /// <summary>
    /// Holds erased payload - colored accent, inset, with the "filling" sheen.
    /// </summary>
    Data,

    /// <summary>
    /// Still drive data, waiting to erase. Flat surface, no inset.
    /// </summary>
    Empty,

    /// <summary>
    /// The cell being erased right now - the leading edge.
    /// </summary>
    Active,

    /// <summary>
    /// A finished cell being re-randomized for another pass (multi-round modes).
    /// </summary>
    Refill,

    /// <summary>
    /// The live edge burning out at the end of an erase.
    /// </summary>
    Fading
}
