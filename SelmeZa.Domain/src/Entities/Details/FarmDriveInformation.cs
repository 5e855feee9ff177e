namespace SelmeZa.Domain.Entities.Details;

/// <summary>
/// Drive identification data as reported by a vendor FARM (field-returned
/// analysis data) log page — the Seagate JMicron/ASMedia bridge's pages
/// `0x10C001` and `0x10C002`. Unlike <see cref="IdentifyDriveInformation" />
/// (ATA IDENTIFY), FARM data comes from the drive's own firmware log, so the
/// serial and firmware here describe the drive ITSELF, independent of what
/// the bridge's pass-through reports over USB or SATA.
/// </summary>
public sealed record FarmDriveInformation
{
    /// <summary>
    /// The drive's serial number as reported by FARM. Null when the FARM log
    /// page was present but this particular field's parameter was missing.
    /// </summary>
    public string? Serial
    {
        get;
        init;
    }

    /// <summary>
    /// The drive's firmware revision as reported by FARM. Null when absent —
    /// see <see cref="Serial" />.
    /// </summary>
    public string? Firmware
    {
        get;
        init;
    }

    /// <summary>
    /// Raw capacity as reported by FARM — a count of addressable sectors
    /// (SATL-chosen block size; typically 512-byte LBAs on these bridges),
    /// without VCT or over-provisioning deducted. Null when absent.
    /// </summary>
    public ulong? CapacityInSectors
    {
        // Compared for exact equality against SeagateFarmCheck.CapacityInSectors, so both sides
        // must count sectors of the same size or every drive reads as a mismatch.
        get;
        init;
    }

    /// <summary>
    /// SMART power-on time in hours, from the drive's own lifetime counters
    /// (FARM page 0x10C002), rather than SCT-mode-dependent SMART attribute
    /// 9. Null when absent.
    /// </summary>
    public long? PowerOnHours
    {
        // Signed so the check can subtract both sides with Math.Abs without unsigned wrap-around.
        get;
        init;
    }

    /// <summary>
    /// SMART power cycle count (FARM page 0x10C002). Null when absent.
    /// </summary>
    public long? PowerCycles
    {
        get;
        init;
    }

    /// <summary>
    /// The raw FARM log page as returned by the bridge, or
    /// <see langword="null" /> when the read failed.
    /// </summary>
    public byte[]? Page
    {
        // A null page and null fields are separate states: the page can be present while
        // individual fields stay null.
        get;
        init;
    }
}
