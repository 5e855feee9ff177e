using System;
using System.Collections.Generic;
using System.Linq;

namespace SelmeZa.Domain.Entities.Details;

/// <summary>
/// Comparison of a <see cref="FarmDriveInformation" /> read from a Seagate
/// bridge's vendor FARM (field-returned analysis data) log page against
/// another identity source (typically plain ATA IDENTIFY/SMART) — identity
/// tells you *which* drive, FARM tells you *its own firmware's* machine-
/// readable story about it, and the two can disagree (an internal firmware
/// mismatch, or a bridge quirk). Knows nothing about how the two were read;
/// both sides are expected in the same unit conventions already (this type
/// compares them literally). Null on a FARM field means that specific
/// comparison can't be made (the corresponding match property is itself
/// null for that field), not "this one field disagrees".
/// </summary>
public sealed record SeagateFarmCheck(
    FarmDriveInformation Farm,
    string? Serial,
    string? Firmware,
    ulong CapacityInSectors,
    long? PowerOnHours,
    long? PowerCycles = null)
{
    /// <summary>
    /// How close two power-on times have to be to count as agreeing.
    /// FARM's value is sampled at whatever the drive's own firmware last
    /// touched the log page, which can lag "right now" by a few hours — a
    /// tight bound would flag every scan as suspect. This still catches a
    /// drive whose FARM page has genuinely stopped updating.
    /// </summary>
    public const int POWER_ON_HOURS_TOLERANCE = 24;

    /// <summary>
    /// How close two power-cycle counts have to be to count as agreeing —
    /// same rationale as <see cref="POWER_ON_HOURS_TOLERANCE" />.
    /// </summary>
    public const int POWER_CYCLES_TOLERANCE = 2;

    public FarmDriveInformation Farm
    {
        get;
        init;
    } = Farm;

    public string? Serial
    {
        get;
        init;
    } = Serial;

    public string? Firmware
    {
        get;
        init;
    } = Firmware;

    public ulong CapacityInSectors
    {
        get;
        init;
    } = CapacityInSectors;

    public long? PowerOnHours
    {
        get;
        init;
    } = PowerOnHours;

    public long? PowerCycles
    {
        get;
        init;
    } = PowerCycles;

    /// <summary>
    /// Null only when the FARM side lacks the field. A null direct Serial normalizes to empty text,
    /// so it still yields a definite result, a mismatch unless FARM is blank too.
    /// </summary>
    public bool? IsSerialMatch =>
        Farm.Serial is null ? null : IsSameText(Serial, Farm.Serial);

    public bool? IsFirmwareMatch =>
        Farm.Firmware is null ? null : IsSameText(Firmware, Farm.Firmware);

    /// <summary>
    /// The direct capacity cannot be null, so only a missing FARM value leaves this comparison
    /// undecided.
    /// </summary>
    public bool? IsCapacityMatch =>
        Farm.CapacityInSectors is { } farmCapacity ? farmCapacity == CapacityInSectors : null;

    /// <summary>
    /// The result is inclusive on both sides. With FARM at 1000 hours, a direct value of 1024
    /// matches and 1025 does not. Either side being null gives null.
    /// </summary>
    public bool? IsPowerOnHoursMatch =>
        Farm.PowerOnHours is { } farmHours && PowerOnHours is { } directHours
            ? Math.Abs(farmHours - directHours) <= POWER_ON_HOURS_TOLERANCE
            : null;

    public bool? IsPowerCyclesMatch =>
        Farm.PowerCycles is { } farmCycles && PowerCycles is { } directCycles
            ? Math.Abs(farmCycles - directCycles) <= POWER_CYCLES_TOLERANCE
            : null;

    /// <summary>
    /// Nulls stay in the list, so callers can tell "not compared" from "agreed".
    /// </summary>
    public IReadOnlyList<bool?> Matches =>
    [
        IsPowerOnHoursMatch,
        IsPowerCyclesMatch,
        IsSerialMatch,
        IsFirmwareMatch,
        IsCapacityMatch,
    ];

    /// <summary>
    /// Only explicit false counts. With every comparison null, this is 0 and IsConsistent is true.
    /// </summary>
    public int MismatchCount => Matches.Count(it => it == false);

    public bool IsConsistent => MismatchCount == 0;

    // Firmware/serial strings come back space-padded in different ways
    // depending on who produced them — collapse space runs before comparing,
    // and compare case-insensitively.
    private static bool IsSameText(string? a, string? b) => string.Equals(Normalize(a), Normalize(b), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Only the space character splits, so tabs or NULs inside the text are compared as they stand.
    /// For example, "ST4000  DM004 " and "st4000 dm004" are equal.
    /// </summary>
    private static string Normalize(string? text) => string.Join(' ', (text ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries));
}
