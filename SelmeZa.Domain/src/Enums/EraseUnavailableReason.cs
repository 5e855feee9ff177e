/*
 * Why erase is unavailable; None (0) means nothing blocks it.
 */
namespace SelmeZa.Domain.Enums;

public enum EraseUnavailableReason
{
    None,
    NotSupportedByDrive,
    Unreadable,
    BlockedByBridge,
    NotAllowedOverUsb,
    PermissionRequired,
}
