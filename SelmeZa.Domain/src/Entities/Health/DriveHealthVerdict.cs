/*
 * Overall drive health from Good to Bad; Unknown is the default.
 */
namespace SelmeZa.Domain.Entities.Health;

public enum DriveHealthVerdict
{
    Unknown,
    Good,
    NeedsAttention,
    Bad,
}
