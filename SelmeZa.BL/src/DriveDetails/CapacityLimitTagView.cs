namespace SelmeZa.BL.DriveDetails;

/// <summary>Projected device range marker of the capacity bar</summary>
/// <param name="Label">Capacity the range represents, for example 256 GB</param>
/// <param name="Tooltip">Explains how the device interprets a write attempt outside the range</param>
public sealed record CapacityLimitTagView(string Label, string Tooltip);
