/*
 * Holds an immutable snapshot of NVMe health counters and temperatures. Host read and written byte
 * totals are derived from the data unit counters through one shared scale constant, rather than
 * stored. Every counter is required, so an instance can only be built with all values set.
 */
namespace SelmeZa.Domain.Entities.Details;

public sealed record NvmeHealthInfo
{
    /// <summary>
    /// Size of one data unit. For example, DataUnitsRead of 2 gives HostReadInBytes of 2 × 512,000
    /// = 1,024,000.
    /// </summary>
    private const ulong DATA_UNIT_IN_BYTES = 512_000UL;

    public required NvmeCriticalWarnings CriticalWarning { get; init; }

    public required int PercentageUsed { get; init; }

    public required int AvailableSpare { get; init; }

    public required int AvailableSpareThreshold { get; init; }

    public required int CompositeTemperature { get; init; }

    public required UInt128 MediaErrors { get; init; }
    public required UInt128 PowerOnHours { get; init; }
    public required UInt128 UnsafeShutdowns { get; init; }
    public required UInt128 PowerCycles { get; init; }
    public required UInt128 DataUnitsRead { get; init; }
    public required UInt128 DataUnitsWritten { get; init; }
    public required uint WarningTemperatureTime { get; init; }
    public required uint CriticalTemperatureTime { get; init; }
    public required UInt128 HostReadCommands { get; init; }
    public required UInt128 HostWriteCommands { get; init; }
    public required UInt128 ControllerBusyTimeInMinutes { get; init; }
    public required UInt128 ErrorInformationLogEntries { get; init; }
    public required IReadOnlyList<int> TemperatureSensorsInKelvin { get; init; }
    public required uint ThermalManagementTransitionCount1 { get; init; }
    public required uint ThermalManagementTransitionCount2 { get; init; }
    public required uint TotalTimeForThermalManagement1InSeconds { get; init; }
    public required uint TotalTimeForThermalManagement2InSeconds { get; init; }

    /// <summary>
    /// Both byte totals are recomputed on each read from the matching data unit counter and are
    /// never stored.
    /// </summary>
    public UInt128 HostReadInBytes => DataUnitsRead * DATA_UNIT_IN_BYTES;
    public UInt128 HostWrittenInBytes => DataUnitsWritten * DATA_UNIT_IN_BYTES;
}
