/*
 * Flattened, storable copy of a drive's identity: model, serial, size, bus, firmware, the NVMe and
 * WWN identifiers, and USB bridge details.
 */
using SelmeZa.Domain.Entities.Snapshots;

namespace SelmeZa.Domain.Entities.DB.Snapshots;

public sealed class DriveSnapshotIdentity
{
    public string? Model { get; set; }
    public string? Serial { get; set; }
    public long SizeInBytes { get; set; }
    public StorageBusType BusType { get; set; }
    public string? Firmware { get; set; }
    public string? Nguid { get; set; }
    public string? Eui64 { get; set; }
    public string? Wwn { get; set; }
    public ushort? UsbBridgeVendorId { get; set; }
    public ushort? UsbBridgeProductId { get; set; }
    public string? UsbBridgeName { get; set; }

    /// <summary>
    /// Copies each field across. The three bridge fields use null-conditional access, so a drive
    /// without a USB bridge yields null for the vendor ID, the product ID and the name.
    /// </summary>
    public static DriveSnapshotIdentity From(DriveIdentity identity) => new()
    {
        Model = identity.Model,
        Serial = identity.Serial,
        SizeInBytes = identity.SizeInBytes,
        BusType = identity.BusType,
        Firmware = identity.Firmware,
        Nguid = identity.Nguid,
        Eui64 = identity.Eui64,
        Wwn = identity.Wwn,
        UsbBridgeVendorId = identity.UsbBridge?.VendorId,
        UsbBridgeProductId = identity.UsbBridge?.ProductId,
        UsbBridgeName = identity.UsbBridge?.Name,
    };
}
