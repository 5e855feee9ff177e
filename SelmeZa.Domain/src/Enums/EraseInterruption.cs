/*
 * Pause is 0, so a default value means Pause, not None.
 */
namespace SelmeZa.Domain.Enums;

public enum EraseInterruption
{
    Pause,
    None,
}
