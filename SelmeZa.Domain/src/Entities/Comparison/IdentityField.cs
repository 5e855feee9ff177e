/*
 * Identity attributes used in comparison; Firmware is 0 and the default.
 */
namespace SelmeZa.Domain.Entities.Comparison;

public enum IdentityField
{
    Firmware,
    Size,
    Nguid,
    Eui64,
    Wwn,
    UsbBridge,
}
