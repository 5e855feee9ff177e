/*
 * Outcome of an ATA unlock attempt; Unlocked is 0 and the default.
 */
namespace SelmeZa.Domain.Enums;

public enum AtaUnlockOutcome
{
    Unlocked,
    PasswordKept,
    NotLocked,
    WrongPassword,
    CountExpired,
    Frozen,
    NotSupported,
    DriveNotFound,
    Failed,
}
