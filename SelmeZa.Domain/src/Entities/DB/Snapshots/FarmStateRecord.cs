/*
 * Stores a Seagate FARM comparison: values read from the FARM log next to the matching IDENTIFY
 * and SMART values, with conversions to and from SeagateFarmCheck.
 */
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Domain.Entities.DB.Snapshots;

public sealed class FarmStateRecord
{
    // FARM block
    public string? Serial { get; set; }
    public string? Firmware { get; set; }
    public long? CapacityInSectors { get; set; }
    public long? PowerOnHours { get; set; }
    public long? PowerCycles { get; set; }
    public byte[]? Page { get; set; }

    // SMART/ATA pair
    public string? IdentifySerial { get; set; }
    public string? IdentifyFirmware { get; set; }
    /// <summary>
    /// Not nullable, because the check always carries an IDENTIFY capacity, unlike the FARM
    /// capacity above.
    /// </summary>
    public long IdentifyCapacityInSectors { get; set; }
    public long? SmartPowerOnHours { get; set; }
    public long? SmartPowerCycles { get; set; }

    /// <summary>
    /// Returns null when check is null. Otherwise it copies each value, casting the unsigned sector
    /// counts to long and keeping a missing FARM capacity as null.
    /// </summary>
    public static FarmStateRecord? From(SeagateFarmCheck? check) => check is null
        ? null
        : new()
        {
            Serial = check.Farm.Serial,
            Firmware = check.Farm.Firmware,
            CapacityInSectors = check.Farm.CapacityInSectors.HasValue
                ? (long)check.Farm.CapacityInSectors.Value
                : null,
            PowerOnHours = check.Farm.PowerOnHours,
            PowerCycles = check.Farm.PowerCycles,
            Page = check.Farm.Page,
            IdentifySerial = check.Serial,
            IdentifyFirmware = check.Firmware,
            IdentifyCapacityInSectors = (long)check.CapacityInSectors,
            SmartPowerOnHours = check.PowerOnHours,
            SmartPowerCycles = check.PowerCycles,
        };

    /// <summary>
    /// Reverses From: it rebuilds the FARM information and the IDENTIFY and SMART values, casting
    /// the sector counts back to ulong, and passes a null FARM capacity through unchanged.
    /// </summary>
    public SeagateFarmCheck ToCheck() => new(
        new FarmDriveInformation { Serial = this.Serial, Firmware = this.Firmware, CapacityInSectors = this.CapacityInSectors.HasValue ? (ulong)this.CapacityInSectors.Value : null, PowerOnHours = this.PowerOnHours, PowerCycles = this.PowerCycles, Page = this.Page },
        this.IdentifySerial,
        this.IdentifyFirmware,
        (ulong)this.IdentifyCapacityInSectors,
        this.SmartPowerOnHours,
        this.SmartPowerCycles);
}
