using System.Text.Json.Serialization;

namespace SelmeZa.Domain.Entities.Details;

public sealed record NvmeNamespaceInfo
{
    public required uint Id { get; init; }
    public required ulong SizeInLbas { get; init; }
    public required ulong CapacityInLbas { get; init; }
    /// <summary>
    /// Used, capacity and size are counts of logical blocks; multiply by LogicalSectorSize for
    /// bytes, e.g. 1000 blocks of 512 bytes is 512000 bytes.
    /// </summary>
    public required ulong UsedInLbas { get; init; }
    public required int LbaFormatIndex { get; init; }
    public required int LogicalSectorSize { get; init; }
    public required int MetadataSize { get; init; }
    public required bool IsThinProvisioned { get; init; }
    public bool MetadataAsExtendedLba { get; init; } // Flbas[4] - true = metadata is appended (extended LBA), false = separated
    public int ProtectionType { get; init; } // Dpc[2:0] - 0=none, 1=Type1, 2=Type2, 3=Type3
    public bool ProtectionInFirstBytes { get; init; } // Dpc[3] - T10 Protection Information location
    public int? FormatProgressPercent { get; init; } // null = not in a format operation
    public required string Nguid { get; init; } // 16-byte Namespace GUID
    public required string Eui64 { get; init; } // 64-bit Extended Unique Identifier
}

public sealed record NvmeSmartAttributeInfo(
    string Name,
    UInt128 RawValue,        // 128-bit raw value — using UInt128 so ulong doesn't silently overflow on multi-word fields
    string FormattedValue,   // human-readable value, e.g. "45 °C" or "3%"
    bool IsWarning);         // whether this value is above a safety threshold

public readonly record struct NvmeVersion(ushort Major, byte Minor, byte Tertiary, uint Raw)
{
    /// <summary>
    /// A raw version of zero is treated as unreported, so Unknown is the only value whose IsKnown
    /// is false.
    /// </summary>
    public bool IsKnown => Raw != 0;

    public static readonly NvmeVersion Unknown = new(0, 0, 0, 0);
}

public record SanitizeOperation(Enums.SanitizeAction Action);

public record SanitizeStatus(Enums.SanitizeState State, double ExactPercent, SanitizeOperation? LastOperation = null)
{
    /// <summary>
    /// Placeholder for when no sanitize state is known; it carries zero progress and no last
    /// operation.
    /// </summary>
    public static readonly SanitizeStatus Unknown = new(Enums.SanitizeState.Unknown, 0);

    /// <summary>
    /// Truncates toward zero, so 99.9 reports as 99 and 100 appears only when ExactPercent reaches
    /// 100.
    /// </summary>
    public int PercentComplete => (int)ExactPercent;
    /// <summary>
    /// Only InProgress counts as running; every other state, Unknown included, reads as idle.
    /// </summary>
    public bool IsRunning => State == Enums.SanitizeState.InProgress;
}
