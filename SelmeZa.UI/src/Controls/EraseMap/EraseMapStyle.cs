namespace SelmeZa.UI.Controls.EraseMap;

/// <summary>
/// The map's two palettes - <see cref="Front"/> is the accent/bright treatment (the device-overview
/// map); <see cref="Crypto"/> is the cool cipher treatment (the add-device wizard's encrypting
/// stage).
/// </summary>
public enum EraseMapStyle
{
    /// <summary>
    /// Data cells keyed to the accent colors.
    /// </summary>
    Front,

    /// <summary>
    /// Tealblue data cells - the encrypting stage.
    /// </summary>
    Crypto
}
