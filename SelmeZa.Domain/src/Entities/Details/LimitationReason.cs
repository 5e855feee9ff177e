/*
 * Why details are limited or unavailable; None (0) means no limitation was recorded.
 */
namespace SelmeZa.Domain.Entities.Details;

public enum LimitationReason
{
    None,
    UnsupportedBusType,
    UsbBridgeWithoutPassthrough,
    NotNvmeDevice,
    IdentifyNotSupported,
    Emulator,
    VirtualDevice,
    Timeout,
    DriveBusy,
    NotLoadedYet,
    FetchFailed,
}
