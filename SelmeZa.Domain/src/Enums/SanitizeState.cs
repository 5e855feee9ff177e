/*
 * Sanitize status of a drive; NeverSanitized is 0 and the default.
 */
namespace SelmeZa.Domain.Enums;

public enum SanitizeState
{
    NeverSanitized,
    InProgress,
    Success,
    Failed,
    Unknown,
}
