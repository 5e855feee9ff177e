namespace SelmeZa.Domain.Enums;

/// <summary>
/// Success is 0, so a default-initialized result reads as Success, not Failed.
/// </summary>
public enum SecureEraseResult
{
    Success,

    /// <summary>
    /// A transport/protocol failure occurred before ERASE PREPARE could be dispatched to the drive.
    /// </summary>
    NotStarted,
    Failed,
    FailedWithPasswordSet,
    SecurityFrozen,
    SecurityCountExpired,
    /// <summary>
    /// Drive enters SECURITY LOCKED mode.
    /// </summary>
    SecurityLocked,
}
