/*
 * Reduces an NVMe critical-warning flag set to the single warning that matters most and maps it to
 * a display string. GetMostActionable walks a fixed priority list and returns the first flag
 * present. Describe switches on that one flag, so only one message is shown even when several bits
 * are set.
 */
namespace SelmeZa.Infrastructure.Native.NVMe;

using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities.Details;

public static class NvmeCriticalWarningNames
{
    /// <summary>
    /// Pick the most actionable warning present using the ReadOnly → Reliability →
    /// Spare → Temperature → Backup → Persistent memory priority.
    /// </summary>
    public static NvmeCriticalWarnings GetMostActionable(NvmeCriticalWarnings warnings)
    {
        // Order here is the priority. With Spare and Temperature both set, Spare is returned
        // because it comes first.
        NvmeCriticalWarnings[] priority =
        [
            NvmeCriticalWarnings.ReadOnlyMode,
            NvmeCriticalWarnings.ReliabilityDegraded,
            NvmeCriticalWarnings.SpareBelowThreshold,
            NvmeCriticalWarnings.TemperatureOutOfRange,
            NvmeCriticalWarnings.VolatileBackupFailed,
            NvmeCriticalWarnings.PersistentMemoryReadOnly,
        ];

        foreach (NvmeCriticalWarnings flag in priority)
        {
            if ((warnings & flag) != 0) return flag;
        }

        // Reached when no flags are set and for bits not in the list, and Describe reports both
        // with the None string.
        return NvmeCriticalWarnings.None;
    }

    public static string Describe(NvmeCriticalWarnings warnings) => GetMostActionable(warnings) switch
    {
        NvmeCriticalWarnings.SpareBelowThreshold  => StringConstants.DriveDetails_CriticalWarning_SpareBelowThreshold,
        NvmeCriticalWarnings.TemperatureOutOfRange          => StringConstants.DriveDetails_CriticalWarning_Temperature,
        NvmeCriticalWarnings.ReliabilityDegraded  => StringConstants.DriveDetails_CriticalWarning_ReliabilityDegraded,
        NvmeCriticalWarnings.ReadOnlyMode             => StringConstants.DriveDetails_CriticalWarning_ReadOnly,
        NvmeCriticalWarnings.VolatileBackupFailed => StringConstants.DriveDetails_CriticalWarning_VolatileBackupFailed,
        NvmeCriticalWarnings.PersistentMemoryReadOnly => StringConstants.DriveDetails_CriticalWarning_PersistentMemoryReadOnly,

        _ => StringConstants.DriveDetails_CriticalWarning_None
    };
}
