/*
 * Builds the short text pieces and SMART row lists for a drive screenshot from a DeviceDetails
 * snapshot. Drive-kind text is split by connection: FormatDriveKind handles USB-attached non-NVMe
 * drives, and FormatDirectDriveKind handles directly attached ATA drives. Each returns null when
 * the drive falls outside its case. Link text falls back to a plain SATA label when the shared
 * formatter reports an unknown SATA speed. SMART rows come from NVMe attributes when the drive has
 * them and from ATA attributes otherwise, and both kinds go through ToRow overloads into one
 * SmartSummaryRow shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.Health;

namespace SelmeZa.BL.DriveDetails;

/// <summary>
/// Value is the decoded text, already localized to the requested temperature scale. RawValue is the
/// grouped raw counter, except for USB rows, where both fields hold the same text.
/// </summary>
public sealed record SmartSummaryRow(
    string Name,
    string Value,
    string RawValue,
    bool IsWarning,
    string Description
);

public static class DriveScreenshotFormatter
{
    /// <summary>
    /// Caps the total across all flattened groups, not the count per group.
    /// </summary>
    private const int MAX_COUNTERS = 6;

    public static string FormatDriveKind(DeviceDetails details)
    {
        UsbStorageInfo? usb = details?.Usb;
        // Returns null for non-USB drives, NVMe drives, and drives whose USB flash details are
        // shown instead.
        if (usb is null || details!.IsNvmeDevice || UsbDetailsFormatter.ShowsUsbFlashDetails(details))
            return null;

        string kind = GetKind(details);
        if (kind is null)
            return null;

        List<string> parts = [kind];
        AtaDriveInfo ata = details.Ata;
        // Formatted with the invariant culture so the rate never picks up culture-specific digits
        // or grouping.
        if (ata?.IsRotating == true)
            parts.Add(string.Format(StringConstants.DriveScreenshot_RotationRate, ata.RotationRate.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        parts.Add(usb.Transport switch
        {
            UsbTransport.BulkOnly => StringConstants.DriveScreenshot_ViaUsbBulkOnly,
            UsbTransport.Uasp => StringConstants.DriveScreenshot_ViaUsbUasp,
            _ => StringConstants.DriveScreenshot_ViaUsb
        });
        // Example: a rotating HDD behind a UASP bridge joins three parts: kind, rotation rate,
        // then the UASP transport text.
        return string.Join(" · ", parts);
    }

    public static string FormatDirectDriveKind(DeviceDetails details)
    {
        // The property pattern both rejects a null Ata and binds it to ata. Any USB or NVMe drive
        // returns null here, leaving it to FormatDriveKind.
        if (details is null || details.Usb is not null || details.IsNvmeDevice || details.Ata is not { } ata)
            return null;
        if (AtaDetailsFormatter.IsHdd(details))
        {
            if (!ata.IsRotating)
                return StringConstants.DriveScreenshot_KindHdd;
            return StringConstants.DriveScreenshot_KindHdd + " · " + string.Format(StringConstants.DriveScreenshot_RotationRate, ata.RotationRate.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        // An ATA drive that is neither an HDD nor solid state gets no kind text.
        return ata.IsSolidState ? StringConstants.DriveScreenshot_KindSsd : null;
    }

    private static string GetKind(DeviceDetails details)
    {
        if (details.Ata is null)
            return null;
        if (AtaDetailsFormatter.IsHdd(details))
            return StringConstants.DriveScreenshot_KindSataHdd;
        // Usb is non-null when called from FormatDriveKind, so a non-HDD behind an unrecognized
        // bridge yields null. Its kind is then left unlabelled rather than guessed.
        if (details.Usb is { IsKnownBridge: false })
            return null;
        return details.Ata.IsSolidState ? StringConstants.DriveScreenshot_KindSataSsd : StringConstants.DriveScreenshot_KindSata;
    }

    public static string FormatLinkConnection(DeviceDetails details) =>
        IsSataSpeedUnknown(details) ? StringConstants.DriveScreenshot_KindSata : DeviceDetailsFormatter.FormatLinkConnection(details);

    public static string FormatUnknownLinkMaximum(DeviceDetails details)
    {
        // Adds a maximum-speed line only when the current speed is unknown and a maximum exists.
        if (!IsSataSpeedUnknown(details) || DeviceDetailsFormatter.FormatLinkMaximum(details) is not { } value)
            return null;
        return string.Format(StringConstants.DriveScreenshot_LinkMaximum, value);
    }

    /// <summary>
    /// Detection compares formatted display text against the resource string, so it depends on both
    /// sides using the same StringConstants value.
    /// </summary>
    private static bool IsSataSpeedUnknown(DeviceDetails details) =>
        DeviceDetailsFormatter.FormatLinkConnection(details) == StringConstants.DriveDetails_SataSpeedUnavailable;

    public static IReadOnlyList<HealthCounterView> GetNvmeCounters(DeviceDetails details)
    {
        // Matches by localized display name. Counters outside this set are dropped, and the order
        // from GetHealthCounters is kept.
        HashSet<string> names =
        [
            StringConstants.DriveDetails_PowerOnHours,
            StringConstants.DriveDetails_PowerCycles,
            StringConstants.DriveDetails_HostReads,
            StringConstants.DriveDetails_HostWrites,
            StringConstants.DriveDetails_SpareCapacityAvailable,
            StringConstants.DriveDetails_MediaErrors
        ];
        return DeviceDetailsFormatter.GetHealthCounters(details).Where(it => names.Contains(it.Name)).ToList();
    }

    /// <summary>
    /// Example: groups of 4 and 5 counters give all 4 from the first group, then the first 2 from
    /// the second.
    /// </summary>
    public static IReadOnlyList<HealthCounterView> GetAtaCounters(IReadOnlyList<IReadOnlyList<HealthCounterView>> groups) =>
        groups.SelectMany(it => it).Take(MAX_COUNTERS).ToList();

    /// <summary>
    /// USB rows have no separate raw value, so Value fills both fields and the tooltip becomes the
    /// description.
    /// </summary>
    public static IReadOnlyList<SmartSummaryRow> GetUsbRows(DeviceDetails details, string model) =>
        UsbDetailsFormatter.GetScreenshotRows(details, model).Select(it => new SmartSummaryRow(it.Name, it.Value, it.Value, it.IsWarning, it.Tooltip)).ToList();

    public static IReadOnlyList<SmartSummaryRow> GetAllSmartRows(DeviceDetails details, TemperatureScale scale = TemperatureScale.Celsius)
    {
        if (details is null)
            return Array.Empty<SmartSummaryRow>();
        // NVMe attributes win whenever HasNvmeSmartAttributes is set. ATA attributes are then
        // ignored.
        return details.HasNvmeSmartAttributes
            ? details.NvmeSmartAttributes.Select(it => ToRow(it, scale)).ToList()
            : details.SmartAttributes.Select(it => ToRow(it, scale)).ToList();
    }

    public static IReadOnlyList<SmartSummaryRow> GetKeySmartRows(DeviceDetails details, TemperatureScale scale = TemperatureScale.Celsius)
    {
        if (details is null)
            return Array.Empty<SmartSummaryRow>();
        IReadOnlyList<SmartSummaryRow> rows = details.HasNvmeSmartAttributes
            ? GetKeyNvmeAttributes(details.NvmeSmartAttributes).Select(it => ToRow(it, scale)).ToList()
            : details.SmartAttributes.Where(it => AtaSmartRules.IsCritical(it.Id) || it.IsFlagged).Select(it => ToRow(it, scale)).ToList();
        // When no key rows match, the full list is returned instead. The result is empty only if
        // the drive has no attributes.
        return rows.Count > 0 ? rows : GetAllSmartRows(details, scale);
    }

    /// <summary>
    /// Output follows the order of KeyNvmeAttributes, not the drive's order. Absent names are
    /// skipped, and for a repeated name only the first match is used.
    /// </summary>
    private static IEnumerable<NvmeSmartAttributeInfo> GetKeyNvmeAttributes(IReadOnlyList<NvmeSmartAttributeInfo> attributes) =>
        KeyNvmeAttributes.Select(name => attributes.FirstOrDefault(it => it.Name == name)).Where(it => it is not null);

    private static readonly string[] KeyNvmeAttributes =
    [
        "Critical Warning",
        "Available Spare Threshold",
        "Controller Busy Time",
        "Unsafe Shutdowns",
        "Number of Error Information Log Entries",
        "Temperature Sensor 2"
    ];

    /// <summary>
    /// Names missing from this map keep their full attribute name through GetValueOrDefault in
    /// ToRow.
    /// </summary>
    private static readonly Dictionary<string, string> ShortNvmeNames = new()
    {
        ["Warning Composite Temperature Time"] = StringConstants.DriveScreenshot_WarningTemperatureTime,
        ["Critical Composite Temperature Time"] = StringConstants.DriveScreenshot_CriticalTemperatureTime,
        ["Number of Error Information Log Entries"] = StringConstants.DriveScreenshot_ErrorLogEntries
    };

    private static SmartSummaryRow ToRow(NvmeSmartAttributeInfo attribute, TemperatureScale scale) =>
        new(
            ShortNvmeNames.GetValueOrDefault(attribute.Name, attribute.Name),
            Temperatures.Localize(attribute.FormattedValue, scale),
            FormatRaw(attribute.RawValue),
            attribute.IsWarning,
            SmartAttributeDescriptions.GetNvme(attribute.Name));

    private static SmartSummaryRow ToRow(SmartAttributeInfo attribute, TemperatureScale scale) =>
        new(
            attribute.Name,
            AtaDetailsFormatter.FormatDecodedValue(attribute, scale),
            attribute.RawValue.ToString("N0", System.Globalization.CultureInfo.CurrentCulture),
            AtaDetailsFormatter.HasWarning(attribute),
            SmartAttributeDescriptions.GetAta(attribute.Id, attribute.Name));

    /// <summary>
    /// Takes UInt128 because NVMe SMART log counters are 128-bit fields. It uses the same "N0"
    /// grouping as the ATA raw values.
    /// </summary>
    private static string FormatRaw(UInt128 raw) =>
        raw.ToString("N0", System.Globalization.CultureInfo.CurrentCulture);
}
