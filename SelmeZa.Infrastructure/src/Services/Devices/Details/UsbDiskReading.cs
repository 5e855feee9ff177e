namespace SelmeZa.Infrastructure.Services.Devices.Details;

/// <summary>
/// Read-only SCSI measurements for a disk behind a USB bridge. Each flag is null when the
/// bridge did not report it, which is never treated as "off".
/// </summary>
internal sealed record UsbDiskReading
{
    /// <summary>
    /// Identity strings from the SCSI inquiry; null when the bridge returned none.
    /// </summary>
    public string? ScsiVendor { get; init; }
    public string? ScsiProduct { get; init; }
    public string? ScsiRevision { get; init; }

    /// <summary>
    /// Null means unreported; callers must not read null as false.
    /// </summary>
    public bool? IsWriteCacheEnabled { get; init; }
    public bool? IsWriteProtected { get; init; }
    public bool? IsTrimEnabled { get; init; }
    public bool? IsRemovableMedia { get; init; }
}
