/*
 * Severity of a user message; Info is 0 and the default.
 */
namespace SelmeZa.Domain.Entities.UserInteraction;

public enum MessageType
{
    Info,
    Error,
    Warning
}
