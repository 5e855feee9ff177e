/*
 * Erase check result; NotChecked is 0, so the default is unchecked.
 */
namespace SelmeZa.Domain.Enums;

public enum EraseCheckStatus
{
    NotChecked,
    Passed,
    Failed,
}
