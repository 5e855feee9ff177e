/*
 * Turns the rows of a drive comparison into display text: a label for each field, the before and
 * after values, and a change summary for the comparison table. FormatValue renders one side of a
 * row according to its unit. FormatChange picks a summary from the row's change kind, falling back
 * to flag-bit differences, a plain "old → new" transition, or a signed delta. FormatTableChange
 * decides when that summary is shown at all. Counters get group separators in the current culture,
 * temperatures follow the user's temperature scale, and GetToneClass maps a change tone to a style
 * class name.
 */
using System.Globalization;
using SelmeZa.BL.DriveDetails;
using SelmeZa.Common;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities.Comparison;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Infrastructure.Native.NVMe;

namespace SelmeZa.UI.Utils;

public static class DriveComparisonFormatter
{
    private const string COUNTER_FORMAT = "N0";
    private const string SEPARATOR = ", ";

    /// <summary>
    /// True only for the three FARM-based fields.
    /// </summary>
    public static bool IsFarm(ComparisonField field) =>
        field is ComparisonField.FarmPowerOnHours or ComparisonField.FarmPowerCycles or ComparisonField.FarmCheck;

    /// <summary>
    /// NVMe health fields get fixed English labels, while USB and FARM fields get localized ones. A
    /// temperature sensor row appends its index, so Index 2 gives "Temperature Sensor 2". Any other
    /// field falls back to the row index followed by the row's own name.
    /// </summary>
    public static string FormatName(ComparisonRow row) => row.Field switch
    {
        ComparisonField.CriticalWarning => "Critical Warning",
        ComparisonField.CompositeTemperature => "Composite Temperature",

        ComparisonField.TemperatureSensor => $"Temperature Sensor {row.Index}",

        ComparisonField.AvailableSpare => "Available Spare",
        ComparisonField.PercentageUsed => "Percentage Used",
        ComparisonField.DataUnitsRead => "Data Units Read",
        ComparisonField.DataUnitsWritten => "Data Units Written",
        ComparisonField.HostReadCommands => "Host Read Commands",
        ComparisonField.HostWriteCommands => "Host Write Commands",
        ComparisonField.ControllerBusyTime => "Controller Busy Time",
        ComparisonField.PowerOnHours => "Power On Hours",
        ComparisonField.PowerCycles => "Power Cycles",
        ComparisonField.UnsafeShutdowns => "Unsafe Shutdowns",
        ComparisonField.MediaErrors => "Media and Data Integrity Errors",
        ComparisonField.ErrorLogEntries => "Number of Error Information Log Entries",
        ComparisonField.WarningTemperatureTime => "Warning Composite Temperature Time",
        ComparisonField.CriticalTemperatureTime => "Critical Composite Temperature Time",
        ComparisonField.ThermalTransitions1 => "Thermal Management Temperature 1 Transition Count",
        ComparisonField.ThermalTransitions2 => "Thermal Management Temperature 2 Transition Count",
        ComparisonField.ThermalTime1 => "Total Time For Thermal Management Temperature 1",
        ComparisonField.ThermalTime2 => "Total Time For Thermal Management Temperature 2",

        ComparisonField.UsbWriteProtection => StringConstants.DriveDetails_WriteProtection,
        ComparisonField.UsbCapacity => StringConstants.Report_Capacity,
        ComparisonField.UsbConnection => StringConstants.DriveDetails_LinkConnection,
        ComparisonField.UsbPort => StringConstants.DriveDetails_UsbPort,
        ComparisonField.UsbVidPid => StringConstants.DriveDetails_UsbVidPid,
        ComparisonField.UsbScsiRevision => StringConstants.DriveDetails_ScsiRevision,
        ComparisonField.FarmPowerOnHours => StringConstants.DriveCompare_FarmPowerOnHours,
        ComparisonField.FarmPowerCycles => StringConstants.DriveCompare_FarmPowerCycles,
        ComparisonField.FarmCheck => StringConstants.DriveCompare_FarmCheck,

        _ => $"{row.Index} {row.Name}"
    };

    /// <summary>
    /// Text-unit rows use only text, and every other unit needs value. An empty text or a missing
    /// value shows the localized "not available" string.
    /// </summary>
    public static string FormatValue(ComparisonRow row, Int128? value, string? text = null)
    {
        if (row.Unit is ComparisonUnit.Text)
            return string.IsNullOrEmpty(text) ? StringConstants.DriveCompare_NotAvailable : text!;

        if (!value.HasValue)
            return StringConstants.DriveCompare_NotAvailable;

        // A flags value is cast to byte, so 5 gives "0x05". OnOff and Consistency treat zero as
        // off and as mismatch, and any other value as on and as consistent. Port and VidPid values
        // pack two numbers, the upper 16 bits and the lower 16 bits: 0x12345678 gives "1234:5678".
        return row.Unit switch
        {
            ComparisonUnit.Flags        => $"0x{(byte)value.Value:X2}",
            ComparisonUnit.OnOff => value.Value == 0 ? StringConstants.DriveDetails_WriteProtectionOff : StringConstants.DriveDetails_WriteProtectionOn,
            ComparisonUnit.Consistency    => value.Value == 0 ? StringConstants.SeagateFarm_Mismatch : StringConstants.SeagateFarm_Consistent,
            ComparisonUnit.UsbSpeed       => UsbDetailsFormatter.FormatGeneration((UsbSpeed)(int)value.Value) ?? StringConstants.DriveCompare_NotAvailable,
            ComparisonUnit.UsbPort        => FormatPort((int)(value.Value >> 16), (int)(value.Value & 0xFFFF)),
            ComparisonUnit.VidPid      => $"{(int)(value.Value >> 16):X4}:{(int)(value.Value & 0xFFFF):X4}",

            _ => WithUnit(row.Unit, value.Value)
        };
    }

    /// <summary>
    /// A hub number of zero or less omits the hub and formats only the port.
    /// </summary>
    private static string FormatPort(int hub, int port) =>
        hub > 0
            ? string.Format(StringConstants.DriveDetails_UsbPortValue, hub, port)
            : string.Format(StringConstants.DriveDetails_UsbPortOnlyValue, port);

    /// <summary>
    /// The NotAvailable, CounterReset and RolledBack kinds win over any unit. After those, a flags
    /// row describes the bits set and cleared. A row without a numeric delta shows "A → B" only
    /// when IsChanged is true, and otherwise shows an empty string. Every remaining row gets its
    /// signed delta.
    /// </summary>
    public static string FormatChange(ComparisonRow row) => row.Change switch
    {
        ComparisonChange.NotAvailable   => StringConstants.DriveCompare_NotAvailable,
        ComparisonChange.CounterReset      => StringConstants.DriveCompare_CounterReset,
        ComparisonChange.RolledBack => string.Format(StringConstants.DriveCompare_RolledBack, FormatDelta(row)),

        _ when row.Unit is ComparisonUnit.Flags => FormatFlags(row),
        _ when !row.Delta.HasValue              => row.IsChanged ? FormatValue(row, row.A, row.TextA) + " → " + FormatValue(row, row.B, row.TextB) : string.Empty,
        _ => FormatDelta(row)
    };

    public static string FormatTableChange(ComparisonRow row)
    {
        // Only rows with a delta, flags rows, or rows whose change kind is not Changed reach
        // FormatChange, so a changed text row shows nothing in the table.
        if (row.Delta.HasValue || row.Unit is ComparisonUnit.Flags || row.Change != ComparisonChange.Changed)
        {
            // An Unchanged row is still shown when Resolution exceeds 1, so that the step size can
            // be displayed.
            if (row.Change != ComparisonChange.Unchanged || row.Resolution > 1)
                return FormatChange(row);
        }

        return string.Empty;
    }

    /// <summary>
    /// Assumes Delta is set. Zero gets "+", and negatives use the Unicode minus sign rather than a
    /// hyphen. Percent deltas are in percentage points, so −3 gives "−3 pp". Other units format the
    /// magnitude through WithUnit with isDifference set, so Celsius uses difference formatting.
    /// </summary>
    private static string FormatDelta(ComparisonRow row)
    {
        var delta = row.Delta!.Value;
        var sign = delta > 0 ? "+" : delta < 0 ? "−" : "+";
        var magnitude = Int128.Abs(delta);

        var measured = row.Unit switch
        {
            ComparisonUnit.Percent => sign + magnitude.ToString(COUNTER_FORMAT, CultureInfo.CurrentCulture) + " pp",
            _ => sign + WithUnit(row.Unit, magnitude, isDifference: true)
        };

        // A zero delta on a coarse counter appends the step. For example, Resolution 10 on a
        // Seconds row adds the step text built from "10 s".
        if (delta == 0 && row.Resolution > 1)
            measured += " (" + string.Format(StringConstants.DriveCompare_Step, WithUnit(row.Unit, row.Resolution, isDifference: true)) + ")";

        return measured;
    }

    /// <summary>
    /// The set and cleared lists are joined with "; ". The result is empty when neither mask has
    /// any bit.
    /// </summary>
    private static string FormatFlags(ComparisonRow row)
    {
        var parts = new List<string>();

        if (row.FlagsSet != 0)
            parts.Add(string.Format(StringConstants.DriveCompare_FlagsSet, DescribeBits(row.FlagsSet)));

        if (row.FlagsCleared != 0)
            parts.Add(string.Format(StringConstants.DriveCompare_FlagsCleared, DescribeBits(row.FlagsCleared)));

        return string.Join("; ", parts);
    }

    /// <summary>
    /// Names each non-None warning whose bits are all in the mask, in the order Enum.GetValues
    /// returns them, joined with ", ".
    /// </summary>
    private static string DescribeBits(NvmeCriticalWarnings warnings) => string.Join(SEPARATOR,
        Enum.GetValues<NvmeCriticalWarnings>()
            .Where(it => it != NvmeCriticalWarnings.None && warnings.HasFlag(it))
            .Select(NvmeCriticalWarningNames.Describe));

    /// <summary>
    /// Negative byte values skip the size helper and show the plain grouped number. Other byte
    /// values are cast to long for the helper. Celsius values are converted to double and shown in
    /// the user's scale. Units not listed show only the number.
    /// </summary>
    private static string WithUnit(ComparisonUnit unit, Int128 value, bool isDifference = false)
    {
        var number = value.ToString(COUNTER_FORMAT, CultureInfo.CurrentCulture);

        return unit switch
        {
            ComparisonUnit.Bytes    => value < 0 ? number : SizeHelper.ByteSizeToString((long)value),
            ComparisonUnit.Seconds     => number + " s",
            ComparisonUnit.Minutes     => number + " min",
            ComparisonUnit.Hours       => number + " h",
            ComparisonUnit.Percent  => number + "%",
            ComparisonUnit.Celsius => isDifference
                ? Temperatures.FormatDifference((double)value, Temperatures.UserScale)
                : Temperatures.Format((double)value, Temperatures.UserScale),

            _ => number
        };
    }

    /// <summary>
    /// Unknown tones give an empty class name.
    /// </summary>
    public static string GetToneClass(ChangeTone tone) => tone switch
    {
        ChangeTone.Bad       => "bad",
        ChangeTone.Attention => "attention",
        ChangeTone.Good      => "good",
        ChangeTone.Neutral   => "neutral",
        _                    => string.Empty
    };
}
