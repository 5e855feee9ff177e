/*
 * Where a device is attached, PCI or USB; Unknown is the default.
 */
namespace SelmeZa.Domain.Entities.Details;

public enum LocationKind
{
    Unknown,
    Pci,
    Usb,
}
