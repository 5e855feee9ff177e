/*
 * Snapshot of the host's processor, OS, runtime and machine name, plus memory and disk space in
 * megabytes; string fields start empty rather than null.
 */
namespace SelmeZa.Domain.Models;

public class SystemInfo
{
    public string ProcessorName { get; set; } = string.Empty;
    public int ProcessorCores { get; set; }
    public string OsVersion { get; set; } = string.Empty;
    public string OsArchitecture { get; set; } = string.Empty;
    public string DotNetVersion { get; set; } = string.Empty;
    public string MachineName { get; set; } = string.Empty;
    public long TotalMemoryMb { get; set; }

    public long AppDriveTotalSpaceMb { get; set; }
    public long AppDriveFreeSpaceMb { get; set; }

    public long BootDriveFreeSpaceMb { get; set; }
}
