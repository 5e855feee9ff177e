/*
 * Holds memory figures for the process and system, each in whole megabytes.
 */
namespace SelmeZa.Domain.Models;

public class RuntimeMetrics
{
    public long AvailableMemoryMb { get; set; }
    public long UsedMemoryMb { get; set; }
    public long WorkingSetMb { get; set; }
    public long GcMemoryMb { get; set; }
}
