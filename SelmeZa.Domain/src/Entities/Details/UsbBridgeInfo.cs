namespace SelmeZa.Domain.Entities.Details;

/// <summary>
/// Identification and capability of the USB-to-ATA bridge chip a drive is
/// attached through — only meaningful for USB, internal drives have no
/// bridge. <see cref="SupportsNvmePassthrough" /> distinguishes a bridge that
/// can talk to a bridged NVMe drive at all from one that hides it.
/// </summary>
public sealed record UsbBridgeInfo
{
    /// <summary>
    /// The USB vendor and product IDs of the bridge chip, not of the drive behind it.
    /// </summary>
    public required ushort VendorId
    {
        get;
        init;
    }

    public required ushort ProductId
    {
        get;
        init;
    }

    public required string Name
    {
        get;
        init;
    }

    /// <summary>
    /// Describes the chip only. It combines with IsNvmeDrive in HidesNvmeDrive and is irrelevant
    /// when the attached drive is SATA.
    /// </summary>
    public required bool SupportsNvmePassthrough
    {
        get;
        init;
    }

    /// <summary>
    /// True when the drive attached through this bridge is an NVMe device
    /// rather than SATA — independent of what the bridge *chip* itself
    /// supports (a SATA-identity enclosure can still be NVMe under the
    /// covers, which is exactly what triggers <see cref="HidesNvmeDrive" />).
    /// </summary>
    public required bool IsNvmeDrive
    {
        // A SATA drive never counts as hidden, whatever SupportsNvmePassthrough says.
        get;
        init;
    }

    /// <summary>
    /// True when the attached drive is NVMe but the bridge offers no NVMe
    /// pass-through to reach it.
    /// </summary>
    public bool HidesNvmeDrive => IsNvmeDrive && !SupportsNvmePassthrough;
}
