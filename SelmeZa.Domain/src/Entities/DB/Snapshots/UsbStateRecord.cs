/*
 * Stores a subset of UsbStorageInfo with a snapshot: IDs, current speed, hub and port, SCSI
 * revision and write protection.
 */
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Domain.Entities.DB.Snapshots;

public sealed class UsbStateRecord
{
    public ushort VendorId { get; set; }
    public ushort ProductId { get; set; }
    public UsbSpeed CurrentSpeed { get; set; }
    public int HubNumber { get; set; }
    public int PortNumber { get; set; }
    public string? ScsiRevision { get; set; }
    public bool? IsWriteProtected { get; set; }

    /// <summary>
    /// Null input gives null. Other UsbStorageInfo fields, such as maximum speed and the bridge
    /// name, are not kept.
    /// </summary>
    public static UsbStateRecord? From(UsbStorageInfo? usb) => usb is null
        ? null
        : new()
        {
            VendorId = usb.VendorId,
            ProductId = usb.ProductId,
            CurrentSpeed = usb.CurrentSpeed,
            HubNumber = usb.HubNumber,
            PortNumber = usb.PortNumber,
            ScsiRevision = usb.ScsiRevision,
            IsWriteProtected = usb.IsWriteProtected,
        };
}
