/*
 * Bit flags that select metrics; All is 7, the three bits combined.
 */
namespace SelmeZa.Domain.Entities;

[Flags]
public enum ProcessMetrics
{
    None = 0,
    Progress = 1 << 0,
    ProcessedBytes = 1 << 1,
    Speed = 1 << 2,
    All = Progress | ProcessedBytes | Speed,
}
