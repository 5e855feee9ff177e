/*
 * Outcome of a sanitize request; Success is 0, so a default reads as Success.
 */
namespace SelmeZa.Domain.Enums;

public enum SanitizeResult
{
    Success,
    Failed,
    AlreadyRunning,
    Frozen,
    InFailureMode,
    NotSupported,
}
