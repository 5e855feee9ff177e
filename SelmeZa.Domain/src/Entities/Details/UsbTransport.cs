/*
 * USB storage transport protocol; Unknown is 0 and the default value.
 */
namespace SelmeZa.Domain.Entities.Details;

public enum UsbTransport
{
    Unknown,
    BulkOnly,
    Uasp,
}
