/*
 * Why a drive is unreadable; None (0) means no reason was recorded.
 */
namespace SelmeZa.Domain.Enums;

public enum UnreadableReason
{
    None,
    AtaLocked,
    Sanitizing,
}
