/*
 * Outcome of connecting to a network share; Success is the default.
 */
namespace SelmeZa.Domain.Enums;

public enum NetworkShareConnectResult
{
    Success,
    AccessDenied,
    InvalidCredentials,
    PathNotFound,
    Failed,
}
