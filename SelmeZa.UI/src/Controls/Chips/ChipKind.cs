namespace SelmeZa.UI.Controls.Chips;

/// <summary>
/// Visual intent of a <see cref="Chip"/>.
/// </summary>
public enum ChipKind
{
    /// <summary>The drive supports the queried capability - success / good.</summary>
    Supported,

    /// <summary>The drive does not support the queried capability - failure / bad.</summary>
    NotSupported,

    /// <summary>The support state is unknown / not yet determined.</summary>
    Unknown,

    /// <summary>Neutral informational chip (no good/bad meaning), e.g. a reported status.</summary>
    Neutral
}
