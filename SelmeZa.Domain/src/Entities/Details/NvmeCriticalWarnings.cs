/*
 * Each member is a single bit, so several warnings combine with bitwise OR, and None (0) means no
 * bit is set.
 */
namespace SelmeZa.Domain.Entities.Details;

[Flags]
public enum NvmeCriticalWarnings
{
    None                       = 0,
    SpareBelowThreshold        = 1 << 0,
    TemperatureOutOfRange      = 1 << 1,
    ReliabilityDegraded        = 1 << 2,
    ReadOnlyMode               = 1 << 3,
    VolatileBackupFailed       = 1 << 4,
    PersistentMemoryReadOnly   = 1 << 5,
}
