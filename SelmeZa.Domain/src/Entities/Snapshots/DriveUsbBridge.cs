/*
 * Identifies a USB bridge by its vendor and product IDs plus a name.
 */
namespace SelmeZa.Domain.Entities.Snapshots;

public sealed record DriveUsbBridge(ushort VendorId, ushort ProductId, string Name);
