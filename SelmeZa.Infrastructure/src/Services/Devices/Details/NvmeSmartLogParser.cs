using System.Buffers.Binary;
using System.Globalization;
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Infrastructure.Services.Devices.Details;

/// <summary>
/// The SMART / Health Information log page (02h), 512 bytes.
/// </summary>
public static class NvmeSmartLogParser
{
    private const int LOG_LENGTH = 512;
    private const int SENSOR_COUNT = 8;

    public static NvmeHealthInfo? TryParse(byte[]? log)
    {
        // Shorter buffers give null rather than a partly read log.
        if (log is null || log.Length < LOG_LENGTH)
            return null;

        var data = log.AsSpan();
        var sensors = new int[SENSOR_COUNT];
        for (int i = 0; i < SENSOR_COUNT; i++)
            sensors[i] = BinaryPrimitives.ReadUInt16LittleEndian(data[(200 + i * 2)..]);

        return new NvmeHealthInfo
        {
            CriticalWarning = (NvmeCriticalWarnings)(data[0] & 0x3F),
            CompositeTemperature = BinaryPrimitives.ReadUInt16LittleEndian(data[1..]),
            AvailableSpare = data[3],
            AvailableSpareThreshold = data[4],
            PercentageUsed = data[5],
            DataUnitsRead = Read128(data, 32),
            DataUnitsWritten = Read128(data, 48),
            HostReadCommands = Read128(data, 64),
            HostWriteCommands = Read128(data, 80),
            ControllerBusyTimeInMinutes = Read128(data, 96),
            PowerCycles = Read128(data, 112),
            PowerOnHours = Read128(data, 128),
            UnsafeShutdowns = Read128(data, 144),
            MediaErrors = Read128(data, 160),
            ErrorInformationLogEntries = Read128(data, 176),
            WarningTemperatureTime = BinaryPrimitives.ReadUInt32LittleEndian(data[192..]),
            CriticalTemperatureTime = BinaryPrimitives.ReadUInt32LittleEndian(data[196..]),
            TemperatureSensorsInKelvin = sensors,
            ThermalManagementTransitionCount1 = BinaryPrimitives.ReadUInt32LittleEndian(data[216..]),
            ThermalManagementTransitionCount2 = BinaryPrimitives.ReadUInt32LittleEndian(data[220..]),
            TotalTimeForThermalManagement1InSeconds = BinaryPrimitives.ReadUInt32LittleEndian(data[224..]),
            TotalTimeForThermalManagement2InSeconds = BinaryPrimitives.ReadUInt32LittleEndian(data[228..]),
        };
    }

    private static UInt128 Read128(ReadOnlySpan<byte> data, int offset)
        => BinaryPrimitives.ReadUInt128LittleEndian(data.Slice(offset, 16));
}

/// <summary>
/// The health log as named attribute rows, in log order.
/// </summary>
public static class NvmeSmartAttributeCatalog
{
    /// <summary>
    /// This is a whole-degree offset, so 300 K shows as 27 °C.
    /// </summary>
    private const int KELVIN_OFFSET = 273;
    /// <summary>
    /// One data unit is 1000 × 512 bytes. For example, 2,000,000 units show as 1024 GB.
    /// </summary>
    private const ulong DATA_UNIT_IN_BYTES = 512_000UL;

    public static IReadOnlyList<NvmeSmartAttributeInfo> Build(NvmeHealthInfo? health)
    {
        if (health is null)
            return [];

        // The composite temperature is flagged from the critical-warning bit alone, not from its
        // value.
        bool temperatureWarning = health.CriticalWarning.HasFlag(NvmeCriticalWarnings.TemperatureOutOfRange);
        var rows = new List<NvmeSmartAttributeInfo>
        {
            new("Critical Warning", (uint)health.CriticalWarning, $"0x{(int)health.CriticalWarning:X2}", health.CriticalWarning != NvmeCriticalWarnings.None),
            new("Composite Temperature", (uint)health.CompositeTemperature, Celsius(health.CompositeTemperature), temperatureWarning),
            new("Available Spare", (uint)health.AvailableSpare, Percent(health.AvailableSpare), health.AvailableSpare < health.AvailableSpareThreshold),
            new("Available Spare Threshold", (uint)health.AvailableSpareThreshold, Percent(health.AvailableSpareThreshold), false),
            new("Percentage Used", (uint)health.PercentageUsed, Percent(health.PercentageUsed), health.PercentageUsed >= 100),
            new("Data Units Read", health.DataUnitsRead, DataUnits(health.DataUnitsRead), false),
            new("Data Units Written", health.DataUnitsWritten, DataUnits(health.DataUnitsWritten), false),
            new("Host Read Commands", health.HostReadCommands, Count(health.HostReadCommands), false),
            new("Host Write Commands", health.HostWriteCommands, Count(health.HostWriteCommands), false),
            new("Controller Busy Time", health.ControllerBusyTimeInMinutes, Minutes(health.ControllerBusyTimeInMinutes), false),
            new("Power Cycles", health.PowerCycles, Count(health.PowerCycles), false),
            new("Power On Hours", health.PowerOnHours, $"{Count(health.PowerOnHours)} h", false),
            new("Unsafe Shutdowns", health.UnsafeShutdowns, Count(health.UnsafeShutdowns), false),
            new("Media and Data Integrity Errors", health.MediaErrors, Count(health.MediaErrors), health.MediaErrors > 0),
            new("Number of Error Information Log Entries", health.ErrorInformationLogEntries, Count(health.ErrorInformationLogEntries), false),
            new("Warning Composite Temperature Time", health.WarningTemperatureTime, Minutes(health.WarningTemperatureTime), health.WarningTemperatureTime > 0),
            new("Critical Composite Temperature Time", health.CriticalTemperatureTime, Minutes(health.CriticalTemperatureTime), health.CriticalTemperatureTime > 0),
        };

        // Sensors the controller does not implement report zero and are left out.
        for (int i = 0; i < health.TemperatureSensorsInKelvin.Count; i++)
        {
            int kelvin = health.TemperatureSensorsInKelvin[i];
            if (kelvin > 0)
                rows.Add(new($"Temperature Sensor {i + 1}", (uint)kelvin, Celsius(kelvin), false));
        }

        return rows;
    }

    private static string Celsius(int kelvin) => $"{kelvin - KELVIN_OFFSET} °C";

    private static string Percent(int value) => $"{value}%";

    /// <summary>
    /// This uses invariant grouping, so 1234567 shows as "1,234,567" whatever the user's culture.
    /// </summary>
    private static string Count(UInt128 value) => value.ToString("N0", CultureInfo.InvariantCulture);

    private static string Minutes(UInt128 value) => $"{Count(value)} min";

    private static string DataUnits(UInt128 units)
    {
        // The result is in decimal gigabytes (10^9 bytes) with at most one decimal place.
        double gigabytes = (double)(units * DATA_UNIT_IN_BYTES) / 1_000_000_000d;
        return $"{Count(units)} ({gigabytes.ToString("0.#", CultureInfo.InvariantCulture)} GB)";
    }
}
