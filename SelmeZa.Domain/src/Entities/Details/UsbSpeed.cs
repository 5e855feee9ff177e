/*
 * USB speed tiers in rising order; Unknown is 0 and the default.
 */
namespace SelmeZa.Domain.Entities.Details;

public enum UsbSpeed
{
    Unknown,
    Low,
    Full,
    High,
    Super,
    SuperPlus,
    SuperPlus10,
    SuperPlus20,
}
