/*
 * Outcome of Format NVM; Success is 0, so a default reads as Success.
 */
namespace SelmeZa.Domain.Enums;

public enum FormatNvmResult
{
    Success,
    NotSent,
    Rejected,
    Unconfirmed,
}
