using System.Globalization;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.BL.DriveDetails;

/// <summary>
/// Presents the Seagate FARM consistency check: a per-field table comparing the Identify value against
/// what the drive's Feature Area Log reports, plus a verdict and a one-line summary.
/// All display strings live here (the domain only carries the structured result), and every method is
/// inert when <see cref="DeviceDetails.SeagateFarm"/> is absent — no FARM check ran for this drive.
/// </summary>
public static class SeagateFarmFormatter
{
    /// <summary>Whether the disk details page includes a FARM check at all.</summary>
    public static bool ShowsFarmCheck(DeviceDetails? details) => details?.SeagateFarm != null;

    /// <summary>Whether a FARM check ran and found the drive consistent.</summary>
    public static bool IsConsistent(DeviceDetails? details) => details?.SeagateFarm?.IsConsistent == true;

    /// <summary>
    /// The verdict heading on the page — consistent or mismatch — or an empty string when no check ran.
    /// </summary>
    public static string FormatVerdict(DeviceDetails? details)
    {
        // With no FARM result, the check never ran, so the verdict heading is left blank rather
        // than claiming a match or a mismatch.
        SeagateFarmCheck? farm = details?.SeagateFarm;
        if (farm == null)
            return string.Empty;

        return farm.IsConsistent ? StringConstants.SeagateFarm_Consistent : StringConstants.SeagateFarm_Mismatch;
    }

    /// <summary>The one-line summary: how many reported fields mismatch, or whether every field matched.</summary>
    public static string FormatSummary(DeviceDetails? details)
    {
        SeagateFarmCheck? farm = details?.SeagateFarm;
        if (farm == null)
            return string.Empty;

        // A null entry in Matches is a field that one side did not report. Only non-null entries
        // count as compared fields, and this count is the denominator of the mismatch summary.
        int reported = farm.Matches.Count(it => it != null);
        // In the mismatch case, the format gets MismatchCount and the reported count. For example,
        // 2 mismatches out of 4 compared fields gives "2 of 4".
        if (!farm.IsConsistent)
            return string.Format(StringConstants.SeagateFarm_SummaryMismatch, farm.MismatchCount, reported);

        // A consistent check still separates the case where every field was compared from the case
        // where some field went unreported. Only the first says all fields matched.
        return reported == farm.Matches.Count
            ? StringConstants.SeagateFarm_SummaryAllMatch
            : StringConstants.SeagateFarm_SummaryReportedMatch;
    }

    /// <summary>
    /// The per-field comparison rows for the page's table: each row pairs the Identify value with the
    /// drive's FARM value and the per-row verdict from <see cref="SeagateFarmCheck"/>. Empty when no
    /// FARM check ran for this drive.
    /// </summary>
    public static IReadOnlyList<FarmComparisonRowView> GetComparisonRows(DeviceDetails? details, bool isSerialMasked = false)
    {
        SeagateFarmCheck? farm = details?.SeagateFarm;
        if (farm == null)
            return [];

        FarmDriveInformation logs = farm.Farm;
        // The serial row is built before the list so masking can replace its values while keeping
        // its match verdict, which is taken from the real serials.
        FarmComparisonRowView serialRow = Row(StringConstants.SerialNumber, farm.Serial, logs.Serial, farm.IsSerialMatch,
            StringConstants.SeagateFarm_SerialTooltip);
        if (isSerialMasked)
        {
            // Each side is masked only when it has text. An unreported side keeps the not-reported
            // placeholder, and its masked flag stays false.
            serialRow = serialRow with
            {
                IdentifyValue = farm.Serial.HasText() ? DeviceDetailsFormatter.MakeSerialDecoy(farm.Serial) : serialRow.IdentifyValue,
                FarmValue = logs.Serial.HasText() ? DeviceDetailsFormatter.MakeSerialDecoy(logs.Serial) : serialRow.FarmValue,
                IsIdentifyMasked = farm.Serial.HasText(),
                IsFarmMasked = logs.Serial.HasText(),
            };
        }

        // The row order here is the table's display order, with serial third.
        return
        [
            Row(StringConstants.SeagateFarm_PowerOnHours, FormatHours(farm.PowerOnHours), FormatHours(logs.PowerOnHours),
                farm.IsPowerOnHoursMatch, StringConstants.SeagateFarm_PowerOnHoursTooltip),
            Row(StringConstants.SeagateFarm_PowerCycles, FormatCount(farm.PowerCycles), FormatCount(logs.PowerCycles),
                farm.IsPowerCyclesMatch, StringConstants.SeagateFarm_PowerCyclesTooltip),
            serialRow,
            Row(StringConstants.SeagateFarm_Firmware, farm.Firmware, logs.Firmware, farm.IsFirmwareMatch,
                StringConstants.SeagateFarm_FirmwareTooltip),
            Row(StringConstants.SeagateFarm_Capacity, FormatSectors(farm.CapacityInSectors),
                logs.CapacityInSectors is { } sectors ? FormatSectors(sectors) : null, farm.IsCapacityMatch,
                StringConstants.SeagateFarm_CapacityTooltip),
        ];
    }

    /// <summary>
    /// A null value shows the not-reported text. A null verdict gives an empty result string and a
    /// null IsMatch, so the row reads neither match nor mismatch. Rows start unmasked, and only the
    /// serial row is changed afterwards.
    /// </summary>
    private static FarmComparisonRowView Row(string name, string? identifyValue, string? farmValue, bool? isMatch, string tooltip) => new(
        name,
        identifyValue ?? StringConstants.SeagateFarm_NotReported,
        farmValue ?? StringConstants.SeagateFarm_NotReported,
        isMatch is { } matched ? matched ? StringConstants.SeagateFarm_Match : StringConstants.SeagateFarm_Mismatch : string.Empty,
        isMatch,
        false,
        false,
        tooltip);

    /// <summary>
    /// The sector count is grouped with the current culture. For example, 1953525168 displays as
    /// "1,953,525,168" under en-US before it is wrapped in the sectors template.
    /// </summary>
    private static string FormatSectors(ulong sectors) => string.Format(StringConstants.SeagateFarm_Sectors, sectors.ToString("N0", CultureInfo.CurrentCulture));

    private static string? FormatCount(long? count) => count?.ToString("N0", CultureInfo.CurrentCulture);

    private static string? FormatHours(long? hours) => hours is { } value ? string.Format(StringConstants.SeagateFarm_Hours, value.ToString("N0", CultureInfo.CurrentCulture)) : null;
}
