/*
 * Describes a USB storage connection: its IDs, bridge, versions, speeds, power, transport, hub
 * location, and SCSI inquiry and capability flags. It also offers a check for a link running below
 * the device's top speed.
 */
using SelmeZa.Domain.Enums;

namespace SelmeZa.Domain.Entities.Details;

/// <summary>
/// Connection and capability information of a USB-attached storage device.
/// </summary>
public sealed record class UsbStorageInfo
{
    public required ushort VendorId { get; init; }
    public required ushort ProductId { get; init; }
    public bool IsKnownBridge { get; init; }
    public string? BridgeName { get; init; }
    public ushort UsbVersion { get; init; }
    public ushort DeviceRelease { get; init; }
    public UsbSpeed CurrentSpeed { get; init; }
    public UsbSpeed MaxSpeed { get; init; }
    public int MaxPowerMilliamps { get; init; }
    public UsbTransport Transport { get; init; }
    /// <summary>
    /// Stays -1 when no command set code has been set.
    /// </summary>
    public int CommandSetCode { get; init; } = -1;
    public int HubNumber { get; init; }
    public int PortNumber { get; init; }
    public string? ScsiVendor { get; init; }
    public string? ScsiProduct { get; init; }
    public string? ScsiRevision { get; init; }
    public bool? IsWriteCacheEnabled { get; init; }
    public bool? IsWriteProtected { get; init; }
    public bool? IsRemovableMedia { get; init; }
    public bool? SupportsUnmap { get; init; }

    /// <summary>
    /// True when CurrentSpeed orders below MaxSpeed, which relies on UsbSpeed members running from
    /// slow to fast. An Unknown or SuperPlus current speed never counts, and neither does a
    /// MaxSpeed of zero.
    /// </summary>
    public bool IsBelowCapability =>
        CurrentSpeed is not (UsbSpeed.Unknown or UsbSpeed.SuperPlus)
        && MaxSpeed != 0
        && CurrentSpeed < MaxSpeed;
}
