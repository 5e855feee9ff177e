/*
 * How an application update failed; None (0) means there was no failure.
 */
namespace SelmeZa.Domain.Enums;

public enum ApplicationUpdateFailureType
{
    None,
    Error,
    NetworkError,
}
