/*
 * Storable form of an NVMe health log, holding the critical warning flags, wear, spare,
 * temperature and error figures, and the large usage counters. From turns an NvmeHealthInfo into a
 * record and passes null through. ToHealthInfo rebuilds the info by copying each field back,
 * converting the warning flags between their enum and a byte.
 */
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Domain.Entities.DB.Snapshots;

public sealed class NvmeHealthRecord
{
    /// <summary>
    /// The flags are kept as a byte; From casts the NvmeCriticalWarnings value down to it, and
    /// ToHealthInfo casts it back.
    /// </summary>
    public byte CriticalWarning { get; set; }
    public int PercentageUsed { get; set; }
    public int AvailableSpare { get; set; }
    public int AvailableSpareThreshold { get; set; }
    public int CompositeTemperature { get; set; }
    /// <summary>
    /// Starts empty, and From stores a copied list, so it is not null after either; ToHealthInfo
    /// still substitutes an empty list for null.
    /// </summary>
    public List<int> TemperatureSensorsInKelvin { get; set; } = new();
    /// <summary>
    /// UInt128 fields take these counters from the info object without any narrowing conversion in
    /// From.
    /// </summary>
    public UInt128 MediaErrors { get; set; }
    public UInt128 PowerOnHours { get; set; }
    public UInt128 UnsafeShutdowns { get; set; }
    public UInt128 PowerCycles { get; set; }
    public UInt128 DataUnitsRead { get; set; }
    public UInt128 DataUnitsWritten { get; set; }
    public uint WarningTemperatureTime { get; set; }
    public uint CriticalTemperatureTime { get; set; }
    public UInt128 HostReadCommands { get; set; }
    public UInt128 HostWriteCommands { get; set; }
    public UInt128 ControllerBusyTimeInMinutes { get; set; }
    public UInt128 ErrorInformationLogEntries { get; set; }
    /// <summary>
    /// The transition counts and total times for the 1 and 2 entries are copied one to one in both
    /// directions.
    /// </summary>
    public uint ThermalManagementTransitionCount1 { get; set; }
    public uint ThermalManagementTransitionCount2 { get; set; }
    public uint TotalTimeForThermalManagement1InSeconds { get; set; }
    public uint TotalTimeForThermalManagement2InSeconds { get; set; }

    /// <summary>
    /// Returns null for a null input instead of an empty record, so callers can tell missing NVMe
    /// health from a log full of zeros.
    /// </summary>
    public static NvmeHealthRecord? From(NvmeHealthInfo? health)
    {
        if (health is null)
            return null;

        // Each property is copied from the info object by name; only the sensor list is copied
        // into a new list, and only the warning flags are converted.
        return new NvmeHealthRecord
        {
            CriticalWarning = (byte)health.CriticalWarning,
            PercentageUsed = health.PercentageUsed,
            AvailableSpare = health.AvailableSpare,
            AvailableSpareThreshold = health.AvailableSpareThreshold,
            CompositeTemperature = health.CompositeTemperature,
            TemperatureSensorsInKelvin = health.TemperatureSensorsInKelvin?.ToList() ?? new List<int>(),
            MediaErrors = health.MediaErrors,
            PowerOnHours = health.PowerOnHours,
            UnsafeShutdowns = health.UnsafeShutdowns,
            PowerCycles = health.PowerCycles,
            DataUnitsRead = health.DataUnitsRead,
            DataUnitsWritten = health.DataUnitsWritten,
            WarningTemperatureTime = health.WarningTemperatureTime,
            CriticalTemperatureTime = health.CriticalTemperatureTime,
            HostReadCommands = health.HostReadCommands,
            HostWriteCommands = health.HostWriteCommands,
            ControllerBusyTimeInMinutes = health.ControllerBusyTimeInMinutes,
            ErrorInformationLogEntries = health.ErrorInformationLogEntries,
            ThermalManagementTransitionCount1 = health.ThermalManagementTransitionCount1,
            ThermalManagementTransitionCount2 = health.ThermalManagementTransitionCount2,
            TotalTimeForThermalManagement1InSeconds = health.TotalTimeForThermalManagement1InSeconds,
            TotalTimeForThermalManagement2InSeconds = health.TotalTimeForThermalManagement2InSeconds
        };
    }

    /// <summary>
    /// Rebuilds the health info field by field; the cast back to NvmeCriticalWarnings restores
    /// whatever bits the byte held.
    /// </summary>
    public NvmeHealthInfo ToHealthInfo() => new()
    {
        CriticalWarning = (NvmeCriticalWarnings)CriticalWarning,
        PercentageUsed = PercentageUsed,
        AvailableSpare = AvailableSpare,
        AvailableSpareThreshold = AvailableSpareThreshold,
        CompositeTemperature = CompositeTemperature,
        TemperatureSensorsInKelvin = TemperatureSensorsInKelvin ?? new List<int>(),
        MediaErrors = MediaErrors,
        PowerOnHours = PowerOnHours,
        UnsafeShutdowns = UnsafeShutdowns,
        PowerCycles = PowerCycles,
        DataUnitsRead = DataUnitsRead,
        DataUnitsWritten = DataUnitsWritten,
        WarningTemperatureTime = WarningTemperatureTime,
        CriticalTemperatureTime = CriticalTemperatureTime,
        HostReadCommands = HostReadCommands,
        HostWriteCommands = HostWriteCommands,
        ControllerBusyTimeInMinutes = ControllerBusyTimeInMinutes,
        ErrorInformationLogEntries = ErrorInformationLogEntries,
        ThermalManagementTransitionCount1 = ThermalManagementTransitionCount1,
        ThermalManagementTransitionCount2 = ThermalManagementTransitionCount2,
        TotalTimeForThermalManagement1InSeconds = TotalTimeForThermalManagement1InSeconds,
        TotalTimeForThermalManagement2InSeconds = TotalTimeForThermalManagement2InSeconds
    };
}
