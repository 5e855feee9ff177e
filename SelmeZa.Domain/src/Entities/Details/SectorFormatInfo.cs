namespace SelmeZa.Domain.Entities.Details;

/// <summary>
/// Logical vs physical sector size, and whether the drive supports 4K
/// (Advanced Format) at the logical layer.
/// </summary>
public sealed record SectorFormatInfo
{
    public required int LogicalSectorSize
    {
        get;
        init;
    }

    public required int PhysicalSectorSize
    {
        get;
        init;
    }

    /// <summary>
    /// Set independently, not derived from the two sizes, so it can disagree with them.
    /// </summary>
    public required bool Supports4KFormat
    {
        get;
        init;
    }

    /// <summary>
    /// True when the bridge itself reported <see cref="LogicalSectorSize" />/
    /// <see cref="PhysicalSectorSize" />/<see cref="Supports4KFormat" />
    /// rather than these coming from an actual parsed IDENTIFY data structure.
    /// </summary>
    public required bool IsReportedByBridge
    {
        // When true, the three values above are the bridge's claim and are not confirmed by the
        // drive.
        get;
        init;
    }
}
