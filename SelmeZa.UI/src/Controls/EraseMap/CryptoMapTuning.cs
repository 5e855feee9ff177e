namespace SelmeZa.UI.Controls.EraseMap;

/// <summary>
/// The tuning parameters of the crypto-erase map.
/// </summary>
public sealed record CryptoMapTuning
{
    /// <summary>
    /// The seconds the completion cascade takes.
    /// </summary>
    public double CascadeTime { get; init; } = 1.6d;

    /// <summary>
    /// The easing curve, where 0 is linear.
    /// </summary>
    public double Steepness { get; init; } = 6.0d;

    /// <summary>
    /// The spatial correlation (0 – 1), 0 being pure per-cell noise.
    /// </summary>
    public double Clustering { get; init; } = 0.8d;

    /// <summary>
    /// The expected size of one erased spot, in cells.
    /// </summary>
    public double SpotCells { get; init; } = 7.0d;
}
