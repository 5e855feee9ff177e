/*
 * Fields a comparison can report: health counters and temperatures, ATA attributes, USB connection
 * properties and Farm values. Members are numbered implicitly, so inserting one shifts the value
 * of every later member.
 */
namespace SelmeZa.Domain.Entities.Comparison;

public enum ComparisonField
{
    CriticalWarning,
    CompositeTemperature,
    TemperatureSensor,
    AvailableSpare,
    PercentageUsed,
    DataUnitsRead,
    DataUnitsWritten,
    HostReadCommands,
    HostWriteCommands,
    ControllerBusyTime,
    PowerOnHours,
    PowerCycles,
    UnsafeShutdowns,
    MediaErrors,
    ErrorLogEntries,
    WarningTemperatureTime,
    CriticalTemperatureTime,
    ThermalTransitions1,
    ThermalTransitions2,
    ThermalTime1,
    ThermalTime2,
    AtaAttribute,
    UsbWriteProtection,
    UsbCapacity,
    UsbConnection,
    UsbPort,
    UsbVidPid,
    UsbScsiRevision,
    FarmPowerOnHours,
    FarmPowerCycles,
    FarmCheck,
}
