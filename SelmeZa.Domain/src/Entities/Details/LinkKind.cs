/*
 * Physical link type; Unknown is 0 and the default value.
 */
namespace SelmeZa.Domain.Entities.Details;

public enum LinkKind
{
    Unknown,
    Pcie,
    Usb,
    Sata,
}
