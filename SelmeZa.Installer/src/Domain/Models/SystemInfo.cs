/*
 * Two property bags with no logic: SystemInfo holds processor, memory, OS, runtime and drive
 * figures, and RuntimeMetrics holds memory figures. Strings start empty rather than null, and
 * numbers start at zero.
 */
namespace SelmeZa.Domain.Models
{
    public class SystemInfo
    {
        public string ProcessorName { get; set; } = string.Empty;
        public int ProcessorCores { get; set; }
        public long TotalMemoryMb { get; set; }
        public string OsVersion { get; set; } = string.Empty;
        public string OsArchitecture { get; set; } = string.Empty;
        public string DotNetVersion { get; set; } = string.Empty;
        public string MachineName { get; set; } = string.Empty;
        public long AppDriveTotalSpaceMb { get; set; }
        public long AppDriveFreeSpaceMb { get; set; }
        /// <summary>
        /// Unlike the app drive pair, only free space is kept for the boot drive.
        /// </summary>
        public long BootDriveFreeSpaceMb { get; set; }
    }

    public class RuntimeMetrics
    {
        public long AvailableMemoryMb { get; set; }
        public long UsedMemoryMb { get; set; }
        public long WorkingSetMb { get; set; }
        public long GcMemoryMb { get; set; }
    }
}
