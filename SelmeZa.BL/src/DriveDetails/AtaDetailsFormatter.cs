/*
 * Turns a drive's DeviceDetails (its SMART attributes, ATA identify data and ATA logs) into
 * localized strings, health states, bar fractions and row views for the ATA details section. Every
 * public method reads the details it is given and recomputes its result from them. The class keeps
 * no state besides constants. Attribute reads go through Find, which skips reserved Not_In_Use
 * entries, and then GetCount and ToCount, which mask raw values to the counter's width. Current
 * values and snapshot values are therefore counted the same way. ShowsAtaDetails gates the counter
 * groups and the self-test log, while endurance, surface, temperature and capability output each
 * check for their own data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelmeZa.Common;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities.DB.Snapshots;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.Health;

namespace SelmeZa.BL.DriveDetails;

/// <summary>
/// Formats the <c>ATA details</c> section, which exists only for ATA and SATA drives.
/// </summary>
public static class AtaDetailsFormatter
{
    // SMART attribute IDs of the counters the section reads.
    private const byte START_STOP_COUNT_ID = 4;
    /// <summary>
    /// Read by ToCount from its low 16 bits only, like COMMAND_TIMEOUTS_ID; every other ID here is
    /// read from the low 32 bits.
    /// </summary>
    private const byte REALLOCATED_SECTORS_ID = 5;
    private const byte SPIN_RETRIES_ID = 10;
    /// <summary>
    /// Only checked for presence: PowerOnHours prefers the decoded AtaPowerOnHours value and uses
    /// this ID just to decide whether an unavailable row is still worth showing.
    /// </summary>
    private const byte POWER_ON_HOURS_ID = 9;
    private const byte POWER_CYCLES_ID = 12;
    /// <summary>
    /// Preferred for the unexpected power loss row when the drive reports it; otherwise
    /// GetCounterGroups reads POWER_OFF_RETRACT_ID under the same label.
    /// </summary>
    private const byte UNEXPECTED_POWER_LOSS_ID = 174;
    private const byte REPORTED_UNCORRECTABLE_ID = 187;
    private const byte COMMAND_TIMEOUTS_ID = 188;
    private const byte POWER_OFF_RETRACT_ID = 192;
    private const byte LOAD_CYCLES_ID = 193;
    private const byte PENDING_SECTORS_ID = 197;
    private const byte UNCORRECTABLE_SECTORS_ID = 198;
    private const byte CRC_ERRORS_ID = 199;

    // The name a reserved attribute that carries no data is reported under.
    private const string NOT_IN_USE_NAME = "Not_In_Use";

    // Percentage used at which an SSD counts as wearing, and as needing attention.
    private const int WEARING_PERCENTAGE_USED = 70;
    /// <summary>
    /// Compared with &gt;= while WEARING_PERCENTAGE_USED is a strict bound for Healthy, so
    /// GetEnduranceState gives Healthy at 50 percent used, Wearing at 75 and Attention at 95.
    /// </summary>
    private const int ATTENTION_PERCENTAGE_USED = 90;

    private const string SEPARATOR = " · ";
    /// <summary>
    /// Fills an empty cell in the self-test rows, such as a zero remaining percentage or no failing
    /// LBA.
    /// </summary>
    private const string NONE = "—";

    // How close to the limit counts as warm — not an ATA definition, just somewhere to draw the line.
    private const int WARM_MARGIN = 5;

    /// <summary>
    /// The SCT error recovery timers count in tenths of a second, so a raw timer of 70 formats as
    /// 7.0 seconds.
    /// </summary>
    private const double ERC_TIMER_UNIT_SECONDS = 0.1;

    // Log hours live in 16 bits, so the log's clock wraps around after this.
    private const long LOG_HOURS_RING = 0xFFFF;

    /// <summary>
    /// Hands the HDD or SSD decision to AtaSmartRules; null details pass null for both the
    /// attributes and the identify data.
    /// </summary>
    public static bool IsHdd(DeviceDetails details) =>
        AtaSmartRules.IsHdd(details?.SmartAttributes, details?.Ata);

    /// <summary>Whether this drive gets the section at all — only ATA and SATA do.</summary>
    public static bool ShowsAtaDetails(DeviceDetails details) =>
        details is { IsNvmeDevice: false } && (details.Ata is not null || details.HasSmartAttributes);

    /// <summary>SSD endurance, read from the drive's wear attribute.</summary>
    public static AtaWear? GetWear(DeviceDetails details) =>
        AtaSmartRules.FindWear(details?.SmartAttributes, IsHdd(details));

    /// <summary>
    /// Endurance output exists only when FindWear returns a value; ShowsSurface relies on this to
    /// keep the surface section off drives that report wear.
    /// </summary>
    public static bool ShowsEndurance(DeviceDetails details) => GetWear(details) is not null;

    /// <summary>
    /// Returns an empty string rather than null when there is no wear attribute, as do the used and
    /// source variants below.
    /// </summary>
    public static string FormatEnduranceRemaining(DeviceDetails details) =>
        GetWear(details) is { } e ? string.Format(StringConstants.DriveDetails_EnduranceRemaining, e.RemainingPercentage) : string.Empty;

    public static string FormatEnduranceUsed(DeviceDetails details) =>
        GetWear(details) is { } e ? string.Format(StringConstants.DriveDetails_EnduranceUsed, e.UsedPercentage) : string.Empty;

    /// <summary>
    /// Names the attribute the wear figures came from, with its normalized value in the current
    /// culture.
    /// </summary>
    public static string FormatEnduranceSource(DeviceDetails details) =>
        GetWear(details) is { } e ? $"{e.Attribute.Name} {e.Attribute.Normalized.ToString(CultureInfo.CurrentCulture)}" : string.Empty;

    /// <summary>Remaining endurance (health) as a 0...1 fraction.</summary>
    public static double GetEnduranceRemainingFraction(DeviceDetails details) =>
        GetWear(details) is { } e ? Math.Clamp(e.RemainingPercentage / 100d, 0d, 1d) : 0d;

    // The wear levels by percentage used.
    public static HealthState GetEnduranceState(DeviceDetails details) => GetWear(details) is not { } e
        ? HealthState.Unknown
        : e.UsedPercentage >= ATTENTION_PERCENTAGE_USED
            ? HealthState.Attention
            : e.UsedPercentage < WEARING_PERCENTAGE_USED ? HealthState.Healthy : HealthState.Wearing;

    /// <summary>
    /// The surface section shows for a drive without endurance data that reports reallocated sectors.
    /// </summary>
    public static bool ShowsSurface(DeviceDetails details) =>
        ShowsAtaDetails(details) && !ShowsEndurance(details) && Find(details, REALLOCATED_SECTORS_ID) != null;

    /// <summary>
    /// Reallocated and pending sectors together.
    /// </summary>
    public static long GetBadSectors(DeviceDetails details) =>
        (GetCount(details, REALLOCATED_SECTORS_ID) ?? 0) + (GetCount(details, PENDING_SECTORS_ID) ?? 0);

    /// <summary>
    /// A drive with only pending sectors still counts, because the total adds pending to
    /// reallocated and treats a missing attribute as zero.
    /// </summary>
    public static bool HasBadSectors(DeviceDetails details) => GetBadSectors(details) > 0;

    public static string FormatSurface(DeviceDetails details)
    {
        // Example: 12 reallocated and 3 pending give 15, shown with the culture's group
        // separators; a total of zero shows the no-bad-sectors text instead.
        var value = GetBadSectors(details);
        return value != 0
            ? string.Format(StringConstants.DriveDetails_SurfaceBadSectors, value.ToString("N0", CultureInfo.CurrentCulture))
            : StringConstants.DriveDetails_SurfaceNoBadSectors;
    }

    /// <summary>
    /// Lists only the counters the drive reports: a missing attribute makes FormatPart return null
    /// and is filtered out, while a reported zero still shows. Example: reallocated 3, no pending
    /// attribute and uncorrectable 0 give two parts; no attributes give an empty string.
    /// </summary>
    public static string FormatSurfaceDetail(DeviceDetails details) => string.Join(SEPARATOR,
        new[]
        {
            FormatPart(StringConstants.DriveDetails_SurfaceReallocated, GetCount(details, REALLOCATED_SECTORS_ID)),
            FormatPart(StringConstants.DriveDetails_SurfacePending, GetCount(details, PENDING_SECTORS_ID)),
            FormatPart(StringConstants.DriveDetails_SurfaceUncorrectable, GetCount(details, UNCORRECTABLE_SECTORS_ID))
        }.Where(it => it != null));

    /// <summary>
    /// Returns null rather than empty so that the callers' Where filters drop the part.
    /// </summary>
    private static string FormatPart(string format, long? count) =>
        count is { } value ? string.Format(format, value.ToString("N0", CultureInfo.CurrentCulture)) : null;

    // --- The ATA logs — SMART's own diagnosis, read rather than computed -

    public static string FormatSmartStatus(DeviceDetails details) =>
        details?.AtaLogs?.SmartStatusPassed is { } passed
            ? passed ? StringConstants.DriveDetails_SmartStatusPassedValue : StringConstants.DriveDetails_SmartStatusFailedValue
            : string.Empty;

    /// <summary>
    /// Compares with false so that an unknown status (null) is not treated as a failure.
    /// </summary>
    public static bool IsSmartStatusFailed(DeviceDetails details) =>
        details?.AtaLogs?.SmartStatusPassed == false;

    /// <summary>
    /// Gives empty with no self-test data and a fixed text when the log says no test has run.
    /// Otherwise it shows type and outcome, plus the age for a finished test.
    /// </summary>
    public static string FormatSelfTest(DeviceDetails details)
    {
        var test = details?.AtaLogs?.LastSelfTest;

        if (test is null)
            return string.Empty;

        if (test.Outcome == AtaSelfTestOutcome.NeverRun)
            return StringConstants.DriveDetails_SelfTestNone;

        // An unrecognised type becomes empty, which would leave a double space in the formatted
        // text; the Replace after formatting collapses it.
        var type = test.Type switch
        {
            AtaSelfTestType.Short => StringConstants.DriveDetails_SelfTestShort,
            AtaSelfTestType.Extended => StringConstants.DriveDetails_SelfTestExtended,
            AtaSelfTestType.Conveyance => StringConstants.DriveDetails_SelfTestConveyance,
            AtaSelfTestType.Selective => StringConstants.DriveDetails_SelfTestSelective,
            _ => string.Empty
        };

        // A failure names the failing LBA when the log gives one; aborted and interrupted share
        // one text.
        var outcome = test.Outcome switch
        {
            AtaSelfTestOutcome.Passed => StringConstants.DriveDetails_SelfTestOutcomePassed,
            AtaSelfTestOutcome.Failed => test.FailingLba is { } lba
                ? string.Format(StringConstants.DriveDetails_SelfTestOutcomeFailedAtLba, lba.ToString("N0", CultureInfo.CurrentCulture))
                : StringConstants.DriveDetails_SelfTestOutcomeFailed,
            AtaSelfTestOutcome.InProgress => StringConstants.DriveDetails_SelfTestOutcomeInProgress,
            AtaSelfTestOutcome.Aborted or AtaSelfTestOutcome.Interrupted => StringConstants.DriveDetails_SelfTestOutcomeAborted,
            _ => StringConstants.DriveDetails_SelfTestResultUnknown
        };

        var value = string.Format(StringConstants.DriveDetails_SelfTestLast, type, outcome).Replace("  ", " ");

        // A self-test still running hasn't finished, so it has no age to show.
        if (test.Outcome != AtaSelfTestOutcome.InProgress && FormatSelfTestAge(details, test) is { } age)
            return value + SEPARATOR + age;

        return value;
    }

    /// <summary>
    /// Returns null, not empty, when there is no test or it never ran; otherwise the tooltip
    /// carries the power-on hour the test ran at.
    /// </summary>
    public static string FormatSelfTestTooltip(DeviceDetails details) =>
        details?.AtaLogs?.LastSelfTest is { Outcome: not AtaSelfTestOutcome.NeverRun } test
            ? string.Format(StringConstants.DriveDetails_SelfTestRanAtTooltip, test.PowerOnHours.ToString("N0", CultureInfo.CurrentCulture))
            : null;

    /// <summary>
    /// Measured against the drive's current power-on hours; when those are unknown FormatAge
    /// returns null and FormatSelfTest leaves the age off.
    /// </summary>
    private static string FormatSelfTestAge(DeviceDetails details, AtaSelfTestResult test) =>
        FormatAge(details.AtaPowerOnHours, test.PowerOnHours);

    private static string FormatAge(long? now, int at)
    {
        // The log's clock is the drive's own power-on time, kept in 16 bits, so once the
        // drive's hours have passed that the gap is taken around the ring.
        if (now is not { } hours)
            return null;

        // Above the ring the difference is reduced modulo 65,536: now 70,000 and test at 4,000
        // give 66,000 mod 65,536 = 464 hours. At or below 65,535 the plain difference is used.
        var gap = hours > LOG_HOURS_RING ? (hours - at) % (LOG_HOURS_RING + 1) : hours - at;

        // A negative gap is taken around the ring: now 100 and a logged 150 give -50, plus 65,536
        // = 65,486 hours.
        if (gap < 0)
            gap += LOG_HOURS_RING + 1;

        // A gap of zero means the same hour, so it reads as less than an hour ago.
        return gap != 0
            ? string.Format(StringConstants.DriveDetails_HoursAgo, gap.ToString("N0", CultureInfo.CurrentCulture))
            : StringConstants.DriveDetails_LessThanHourAgo;
    }

    /// <summary>
    /// Whether the last self-test ended in failure; a test still running doesn't count.
    /// </summary>
    public static bool IsSelfTestFailed(DeviceDetails details) =>
        details?.AtaLogs?.LastSelfTest?.Outcome == AtaSelfTestOutcome.Failed;

    /// <summary>SCT's temperature record — the lifetime range and how often the drive went over its limit.</summary>
    public static string FormatSctTemperatures(DeviceDetails details, TemperatureScale scale = TemperatureScale.Celsius)
    {
        var temperatures = details?.AtaLogs?.SctTemperatures;

        if (temperatures is null)
            return string.Empty;

        // The lifetime range shows only when both the minimum and the maximum are known.
        var lifetime = temperatures.LifetimeMin is { } min && temperatures.LifetimeMax is { } max
            ? string.Format(StringConstants.DriveDetails_SctLifetime, Temperatures.FormatRange(min, max, scale)) : null;
        // A missing or zero over-limit count is left out rather than shown as zero.
        var overLimit = temperatures.OverLimitCount is { } over and > 0
            ? string.Format(StringConstants.DriveDetails_SctOverLimit, over.ToString("N0", CultureInfo.CurrentCulture)) : null;
        // Empty when neither part exists.
        return string.Join(SEPARATOR, new[] { lifetime, overLimit }.Where(it => it != null));
    }

    /// <summary>
    /// Needs both the power-cycle minimum and maximum; otherwise empty.
    /// </summary>
    public static string FormatPowerCycleTemperatures(DeviceDetails details, TemperatureScale scale = TemperatureScale.Celsius) =>
        details?.AtaLogs?.SctTemperatures is { PowerCycleMin: { } min, PowerCycleMax: { } max }
            ? string.Format(StringConstants.DriveDetails_SctPowerCycle, Temperatures.FormatRange(min, max, scale))
            : string.Empty;

    /// <summary>
    /// The drive's full self-test log, not only the last test.
    /// </summary>
    public static IReadOnlyList<AtaSelfTestResult> GetSelfTests(DeviceDetails details) =>
        ShowsAtaDetails(details) ? details.AtaLogs?.SelfTests ?? [] : [];

    /// <summary>
    /// Goes through GetSelfTests, so NVMe drives and drives without ATA data never show the log.
    /// </summary>
    public static bool ShowsSelfTests(DeviceDetails details) => GetSelfTests(details).Count > 0;

    /// <summary>
    /// One row per log entry, in log order. Each row holds the type, the text for the raw status
    /// code, the remaining percentage (a dash at zero), the power-on hour and the failing LBA or a
    /// dash. The failed flag comes from the decoded outcome, not the status code.
    /// </summary>
    public static IReadOnlyList<SelfTestRowView> GetSelfTestRows(DeviceDetails details) =>
        GetSelfTests(details).Select(it => new SelfTestRowView(
            FormatTestType(it.Type), FormatTestResult(it.StatusCode), it.RemainingPercent > 0 ? $"{it.RemainingPercent}%" : NONE,
            string.Format(StringConstants.DriveDetails_SelfTestLifetimeValue, it.PowerOnHours.ToString("N0", CultureInfo.CurrentCulture)),
            it.FailingLba is { } lba ? lba.ToString("N0", CultureInfo.CurrentCulture) : NONE, it.Outcome == AtaSelfTestOutcome.Failed)).ToList();

    /// <summary>
    /// Types other than the four known ones share the 'other' text, whereas FormatSelfTest leaves
    /// them blank.
    /// </summary>
    private static string FormatTestType(AtaSelfTestType type) => type switch
    {
        AtaSelfTestType.Short => StringConstants.DriveDetails_SelfTestTypeShort,
        AtaSelfTestType.Extended => StringConstants.DriveDetails_SelfTestTypeExtended,
        AtaSelfTestType.Conveyance => StringConstants.DriveDetails_SelfTestTypeConveyance,
        AtaSelfTestType.Selective => StringConstants.DriveDetails_SelfTestTypeSelective,
        _ => StringConstants.DriveDetails_SelfTestTypeOther
    };

    // The status codes an ATA self-test log entry can end with.
    private static string FormatTestResult(int statusCode) => statusCode switch
    {
        0 => StringConstants.DriveDetails_SelfTestResultPassed,
        1 => StringConstants.DriveDetails_SelfTestResultAborted,
        2 => StringConstants.DriveDetails_SelfTestResultInterrupted,
        3 => StringConstants.DriveDetails_SelfTestResultFatal,
        4 => StringConstants.DriveDetails_SelfTestResultUnknownElement,
        5 => StringConstants.DriveDetails_SelfTestResultElectrical,
        6 => StringConstants.DriveDetails_SelfTestResultServo,
        7 => StringConstants.DriveDetails_SelfTestResultRead,
        8 => StringConstants.DriveDetails_SelfTestResultHandling,
        15 => StringConstants.DriveDetails_SelfTestResultInProgress,
        _ => StringConstants.DriveDetails_SelfTestResultUnknown
    };

    /// <summary>
    /// The drive's current temperature from its SMART attributes.
    /// </summary>
    public static int? GetTemperature(DeviceDetails details) => AtaSmartRules.FindTemperature(details?.SmartAttributes);

    // --- Temperature bar column ----------------------------------------

    public static bool HasTemperature(DeviceDetails details) => GetTemperature(details) is not null;

    /// <summary>
    /// Falls back to the shared unavailable text rather than an empty string when no temperature is
    /// reported.
    /// </summary>
    public static string FormatTemperature(DeviceDetails details, TemperatureScale scale = TemperatureScale.Celsius) =>
        GetTemperature(details) is { } t ? Temperatures.Format(t, scale) : DeviceDetailsFormatter.Unavailable;

    /// <summary>
    /// The drive's own operating limit, from the SCT temperature record.
    /// </summary>
    public static int? GetMaxOperatingLimit(DeviceDetails details) =>
        details?.AtaLogs?.SctTemperatures?.MaxOperatingLimit;

    /// <summary>
    /// Example: a limit of 60 gives a scale max of 65, so a reading of 52 fills 52/65 = 0.8 of the
    /// bar. With no positive limit the bar stays empty.
    /// </summary>
    public static double GetTemperatureFraction(DeviceDetails details) =>
        GetTemperature(details) is { } t && GetTemperatureScaleMax(details) is { } max
            ? Math.Clamp((double)t / max, 0d, 1d)
            : 0d;

    /// <summary>
    /// The warning mark sits two margins below the scale end, one margin below the limit: max 65
    /// gives 55/65, about 0.846. Math.Max keeps tiny limits from going negative, and with no limit
    /// the mark is at the bar's end.
    /// </summary>
    public static double GetTemperatureWarningFraction(DeviceDetails details) =>
        GetTemperatureScaleMax(details) is { } max ? (double)Math.Max(max - WARM_MARGIN - WARM_MARGIN, 0) / max : 1d;

    /// <summary>
    /// The critical mark is the limit itself: max 65 gives 60/65, about 0.923. With no limit it
    /// sits at the bar's end.
    /// </summary>
    public static double GetTemperatureCriticalFraction(DeviceDetails details) =>
        GetTemperatureScaleMax(details) is { } max ? (double)(max - WARM_MARGIN) / max : 1d;

    // The scale runs the margin past the limit, so the limit itself sits short of the bar's end.
    private static int? GetTemperatureScaleMax(DeviceDetails details) =>
        GetMaxOperatingLimit(details) is { } limit and > 0 ? limit + WARM_MARGIN : null;

    /// <summary>
    /// Compares with the raw limit, not the scale max. With limit 60, readings of 60 and above are
    /// Attention, below 55 Healthy, and 55 to 59 Wearing. It is Unknown when either value is
    /// missing, and unlike the fractions a non-positive limit is still compared.
    /// </summary>
    public static HealthState GetTemperatureState(DeviceDetails details) =>
        GetTemperature(details) is { } t && GetMaxOperatingLimit(details) is { } limit
            ? t >= limit
                ? HealthState.Attention
                : t < limit - WARM_MARGIN ? HealthState.Healthy : HealthState.Wearing
            : HealthState.Unknown;

    public static string FormatTemperatureLimit(DeviceDetails details, TemperatureScale scale = TemperatureScale.Celsius)
    {
        // Needs both a limit and a current temperature, so the row never shows a limit without a
        // reading to compare it with.
        if (GetMaxOperatingLimit(details) is not { } limit || !HasTemperature(details))
            return string.Empty;

        // Healthy and any other state map to the normal text.
        var state = GetTemperatureState(details) switch
        {
            HealthState.Wearing => StringConstants.DriveDetails_TemperatureWarm,
            HealthState.Attention => StringConstants.DriveDetails_TemperatureHot,
            _ => StringConstants.DriveDetails_TemperatureNormal
        };
        return state + SEPARATOR + string.Format(StringConstants.DriveDetails_SctOperatingLimit, Temperatures.Format(limit, scale));
    }

    /// <summary>
    /// The drive's counters in three groups: power, usage, and errors. HDDs show their
    /// mechanical counters, SSDs the bytes read and written; only the counters the drive reports take a row.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<HealthCounterView>> GetCounterGroups(DeviceDetails details, DriveSnapshotEntity lastInspection = null)
    {
        // Without ATA details there are no groups; otherwise there are always three (power, usage,
        // errors), and any of them may be empty.
        if (!ShowsAtaDetails(details))
            return [];

        var isHdd = IsHdd(details);

        // Error counters only mean something as movement, so they are compared with the last inspection.
        return
        [
            Present(PowerOnHours(details),
                Counter(details, POWER_CYCLES_ID, StringConstants.DriveDetails_PowerCycles, StringConstants.DriveDetails_PowerCyclesTooltip),
                Counter(details, Find(details, UNEXPECTED_POWER_LOSS_ID) != null ? UNEXPECTED_POWER_LOSS_ID : POWER_OFF_RETRACT_ID,
                    StringConstants.DriveDetails_UnexpectedPowerLoss, StringConstants.DriveDetails_UnexpectedPowerLossTooltip)),
            isHdd
                ? Present(Counter(details, LOAD_CYCLES_ID, StringConstants.DriveDetails_LoadCycles, StringConstants.DriveDetails_LoadCyclesTooltip),
                    Counter(details, START_STOP_COUNT_ID, StringConstants.DriveDetails_StartStopCount, StringConstants.DriveDetails_StartStopCountTooltip),
                    Counter(details, SPIN_RETRIES_ID, StringConstants.DriveDetails_SpinRetries, StringConstants.DriveDetails_SpinRetriesTooltip, warnsAboveZero: true))
                : Present(Bytes(details.AtaHostReadBytes, StringConstants.DriveDetails_HostReads, StringConstants.DriveDetails_HostReadsTooltip),
                    Bytes(details.AtaHostWrittenBytes, StringConstants.DriveDetails_HostWrites, StringConstants.DriveDetails_HostWritesTooltip)),
            Present(GrowingCounter(details, lastInspection, CRC_ERRORS_ID, StringConstants.DriveDetails_InterfaceCrcErrors,
                    StringConstants.DriveDetails_InterfaceCrcErrorsTooltip),
                ErrorLogEntries(details),
                LastAtaError(details),
                GrowingCounter(details, lastInspection, COMMAND_TIMEOUTS_ID, StringConstants.DriveDetails_CommandTimeouts,
                    StringConstants.DriveDetails_CommandTimeoutsTooltip))
        ];
    }

    /// <summary>
    /// Prefers the decoded hours. If only attribute 9 exists, the row still shows, but as
    /// unavailable with its own tooltip. With neither there is no row.
    /// </summary>
    private static HealthCounterView PowerOnHours(DeviceDetails details)
    {
        if (details.AtaPowerOnHours is { } hours)
            return new(StringConstants.DriveDetails_PowerOnHours,
                string.Format(StringConstants.DriveDetails_PowerOnHoursValue, hours.ToString("N0", CultureInfo.CurrentCulture)),
                StringConstants.DriveDetails_PowerOnHoursTooltip);

        return Find(details, POWER_ON_HOURS_ID) is not null
            ? new(StringConstants.DriveDetails_PowerOnHours, DeviceDetailsFormatter.Unavailable, StringConstants.DriveDetails_PowerOnHoursUnknownTooltip)
            : null;
    }

    /// <summary>
    /// Drops the counters that came back null, so only reported counters take a row.
    /// </summary>
    private static IReadOnlyList<HealthCounterView> Present(params HealthCounterView[] counters) => [.. counters.Where(it => it is not null)];

    private static HealthCounterView Counter(DeviceDetails details, byte id, string name, string tooltip, bool warnsAboveZero = false)
    {
        if (GetCount(details, id) is not { } value)
            return null;

        // Marked as a warning only when the caller asks for it and the count is above zero; here
        // that is spin retries alone.
        return new(name, value.ToString("N0", CultureInfo.CurrentCulture), tooltip) { IsWarning = warnsAboveZero && value > 0 };
    }

    /// <summary>
    /// A counter that only means something as movement — the value alone says whether errors have
    /// happened, but whether they still are is what the snapshot taken at the last inspection is kept for.
    /// </summary>
    private static HealthCounterView GrowingCounter(DeviceDetails details, DriveSnapshotEntity lastInspection, byte id, string name, string tooltip)
    {
        // No current count means no row, whatever the snapshot holds.
        if (GetCount(details, id) is not { } value)
            return null;

        // Both sides go through the same masking, so the snapshot's raw value compares like for like.
        var previous = lastInspection?.AtaAttributes.FirstOrDefault(it => it.Id == id && it.Name != NOT_IN_USE_NAME) is { } record
            ? ToCount(id, record.RawValue)
            : (long?)null;

        // With no snapshot, or no matching attribute in it, there is no baseline and so no
        // warning. Otherwise it warns only when the count rose, for example 12 now against 10
        // before.
        return new(name, value.ToString("N0", CultureInfo.CurrentCulture), tooltip) { IsWarning = previous is { } last && value > last };
    }

    private static HealthCounterView ErrorLogEntries(DeviceDetails details)
    {
        // The row shows whenever the error log was read, so zero entries still show as 0.
        if (details.AtaLogs?.ErrorLog is not { } log)
            return null;

        return new(StringConstants.DriveDetails_AtaErrorLogEntries, log.Count.ToString("N0", CultureInfo.CurrentCulture),
            StringConstants.DriveDetails_AtaErrorLogEntriesTooltip);
    }

    private static HealthCounterView LastAtaError(DeviceDetails details)
    {
        // Needs at least one entry and a known power-on hour for the last error.
        if (details.AtaLogs?.ErrorLog is not { Count: > 0, LastErrorPowerOnHours: { } hours })
            return null;

        var hoursText = hours.ToString("N0", CultureInfo.CurrentCulture);
        // With the drive's current hours known this reads as an age; otherwise it falls back to
        // the absolute hour.
        var ago = FormatAge(details.AtaPowerOnHours, hours) ?? string.Format(StringConstants.DriveDetails_AtHours, hoursText);

        return new(StringConstants.DriveDetails_LastAtaError, ago, string.Format(StringConstants.DriveDetails_LastAtaErrorTooltip, hoursText));
    }

    /// <summary>
    /// The byte count is cast to ulong for SizeHelper.
    /// </summary>
    private static HealthCounterView Bytes(long? bytes, string name, string tooltip) =>
        bytes is { } count ? new(name, SizeHelper.ByteSizeToString((ulong)count, Precision.Default), tooltip) : null;

    /// <summary>
    /// Firmware support — what the drive advertises being able to do, each with its current state.
    /// Supported but disabled matters: the drive can do it, the operating system asked it not to.
    /// Three bands: the standards the drive speaks, the features it has, and security and erasure.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<CapabilityView>> GetCapabilityColumns(DeviceDetails details)
    {
        var ata = details?.Ata;

        // Without ATA identify data there are no capability columns, even if SMART attributes
        // exist.
        if (ata is null)
            return [];

        var notSupported = StringConstants.DriveDetails_CapabilityNotSupported;

        // The feature column; its first row is read look-ahead on an HDD and trim otherwise.
        var columns = new List<CapabilityView>
        {
            // Trim means nothing on a hard drive, so an HDD shows read look-ahead in its place.
            IsHdd(details) ? DeviceDetailsFormatter.Feature(StringConstants.DriveDetails_ReadLookAhead,
                    ata.IsReadLookAheadSupported, ata.IsReadLookAheadEnabled, StringConstants.DriveDetails_ReadLookAheadTooltip)
                : Row(StringConstants.DriveDetails_Trim, FormatTrim(ata), ata.IsTrimSupported, StringConstants.DriveDetails_TrimTooltip),
            DeviceDetailsFormatter.Feature(StringConstants.DriveDetails_WriteCache,
                ata.IsWriteCacheSupported, ata.IsWriteCacheEnabled, StringConstants.DriveDetails_WriteCacheTooltip),
            Row(StringConstants.DriveDetails_Puis,
                StringConstants.DriveDetails_CapabilitySupported + SEPARATOR
                    + (ata.IsPuisEnabled ? StringConstants.DriveDetails_FeatureEnabled : StringConstants.DriveDetails_FeatureDisabled),
                ata.IsPuisSupported, StringConstants.DriveDetails_PuisTooltip)
        };

        // Advanced power management is left out altogether when unsupported rather than given a
        // not-supported row. When disabled it shows the disabled text, otherwise its current
        // level.
        if (ata.IsApmSupported)
        {
            columns.Add(Row(StringConstants.DriveDetails_PowerManagement,
                ata.IsApmEnabled ? string.Format(StringConstants.DriveDetails_PowerManagementValue, ata.ApmLevel) : StringConstants.DriveDetails_FeatureDisabled,
                true, StringConstants.DriveDetails_PowerManagementTooltip));
        }

        // Listed for every drive with identify data; Row swaps the listing for the not-supported
        // text when SCT is absent.
        columns.Add(Row(StringConstants.DriveDetails_Sct, FormatSct(details, ata),
            ata.IsSctSupported, StringConstants.DriveDetails_SctTooltip));

        // Standards column; each row counts as supported only when its value was reported: a
        // positive major version bit, a non-negative SATA bit, a known sector format, NCQ support.
        var general = new[]
        {
            // Major version only rather than its description string.
            Row(StringConstants.DriveDetails_AtaStandard, FormatAtaStandard(ata), ata.MajorVersionBit > 0, StringConstants.DriveDetails_AtaStandardTooltip),
            Row(StringConstants.DriveDetails_SataRevision, FormatSataRevision(ata), ata.SataRevisionBit >= 0, StringConstants.DriveDetails_SataRevisionTooltip),
            // Sector format — physical and logical sector size.
            Row(StringConstants.DriveDetails_SectorFormat,
                DeviceDetailsFormatter.FormatSectorFormat(details), details.SectorFormat is not null, DeviceDetailsFormatter.FormatSectorFormatTooltip(details)),
            Row(StringConstants.DriveDetails_Ncq,
                ata.IsNcqSupported ? string.Format(StringConstants.DriveDetails_NcqValue, ata.NcqQueueDepth) : notSupported,
                ata.IsNcqSupported, StringConstants.DriveDetails_NcqTooltip)
        };

        // Security first — ATA Security says what sits around the rest.
        var erase = new[]
        {
            FormatSecurity(ata),
            Row(StringConstants.DriveDetails_SecurityErase, FormatSecurityErase(ata), ata.IsSecuritySupported, StringConstants.DriveDetails_SecurityEraseTooltip),
            Sanitize(ata),
            HiddenArea(details, ata, notSupported)
        };

        // Returned in display order: standards, features, then security and erasure.
        return new IReadOnlyList<CapabilityView>[] { general, columns, erase };
    }

    // Whether part of the drive's capacity is hidden from the host, under the name of the
    // standard the drive uses for it — HPA or AMA.
    private static CapabilityView HiddenArea(DeviceDetails details, AtaDriveInfo ata, string notSupported)
    {
        // Labelled AMA only when the drive has AMA but not HPA; when it has both, HPA names the
        // row.
        var ama = !ata.IsHpaSupported && ata.IsAmaSupported;
        var hostProtected = ata.IsHpaSupported || ata.IsAmaSupported;
        // Set when the capacity limit says an HPA or AMA limit is in effect.
        var changed = details.AtaCapacityLimit is { IsHpaLimited: true } or { IsAmaLimited: true };
        // The value is not supported first, then the reading text while IsReadingMore is set, then
        // set or not set. IsWarning follows changed on its own.
        return Row(ama ? StringConstants.DriveDetails_AccessibleMaxAddress : StringConstants.DriveDetails_HostProtectedArea,
            !hostProtected ? notSupported : details.IsReadingMore ? StringConstants.DriveDetails_ReadingValue
                : changed ? StringConstants.DriveDetails_HpaSet : StringConstants.DriveDetails_HpaNotSet, hostProtected,
            ama ? StringConstants.DriveDetails_AmaTooltip : StringConstants.DriveDetails_HpaTooltip) with { IsWarning = changed };
    }

    /// <summary>
    /// Replaces the value with the not-supported text whenever isSupported is false, so callers may
    /// pass any value, even empty, for that case.
    /// </summary>
    private static CapabilityView Row(string name, string value, bool isSupported, string tooltip) =>
        new(name, isSupported ? value : StringConstants.DriveDetails_CapabilityNotSupported, isSupported, tooltip);

    /// <summary>
    /// Example: bit 11 gives ACS-4, bit 8 gives ATA8-ACS and bit 7 gives ATA/ATAPI-7. Zero or below
    /// is unavailable, matching the &gt; 0 support check in GetCapabilityColumns.
    /// </summary>
    private static string FormatAtaStandard(AtaDriveInfo ata) => ata.MajorVersionBit switch
    {
        >= 9 => $"ACS-{ata.MajorVersionBit - 7}",
        8 => "ATA8-ACS",
        > 0 => $"ATA/ATAPI-{ata.MajorVersionBit}",
        _ => DeviceDetailsFormatter.Unavailable
    };

    /// <summary>
    /// Bits 0 to 4 index the fixed names, and 5 and up count on from 3.0, so bit 7 gives 3.2. A
    /// negative bit is unavailable, matching the &gt;= 0 support check.
    /// </summary>
    private static string FormatSataRevision(AtaDriveInfo ata) => ata.SataRevisionBit switch
    {
        < 5 and >= 0 => new[] { "ATA8-AST", "1.0a", "II Ext", "2.5", "2.6" }[ata.SataRevisionBit],
        >= 5 => $"3.{ata.SataRevisionBit - 5}",
        _ => DeviceDetailsFormatter.Unavailable
    };

    private static string FormatTrim(AtaDriveInfo ata)
    {
        var modes = new[]
        {
            ata.IsDeterministicReadAfterTrim ? StringConstants.DriveDetails_TrimDeterministic : null,
            ata.IsZeroesReadAfterTrim ? StringConstants.DriveDetails_TrimZeroes : null
        }.Where(it => it != null).ToList();

        // Lists the read-after-trim behaviours the drive reports; with neither, the row just says
        // supported.
        return modes.Count > 0 ? string.Join(SEPARATOR, modes) : StringConstants.DriveDetails_CapabilitySupported;
    }

    /// <summary>What SCT offers — error recovery control with its current setting, temperature, data tables.</summary>
    private static string FormatSct(DeviceDetails details, AtaDriveInfo ata) => string.Join(SEPARATOR,
        new[]
        {
            ata.IsSctErrorRecoveryControlSupported ? FormatErc(details.AtaLogs) : null,
            StringConstants.DriveDetails_SctTemperature,
            ata.IsSctDataTablesSupported ? StringConstants.DriveDetails_SctDataTables : null
        }.Where(it => it != null));

    private static string FormatErc(AtaHealthLogs logs)
    {
        // Without a read timer the SCT listing names ERC with no setting.
        if (logs?.ErcReadTimer is not { } timer)
            return StringConstants.DriveDetails_SctErc;

        // Zero means disabled rather than zero seconds.
        if (timer == 0 && (logs.ErcWriteTimer is not { } write || write == 0))
            return StringConstants.DriveDetails_SctErcOff;

        // The write timer shows only when it differs: read 70 and write 100 give '7.0 / 10.0',
        // while an equal or missing write timer gives '7.0'.
        var seconds = logs.ErcWriteTimer is { } t && t != timer ? $"{FormatErcSeconds(timer)} / {FormatErcSeconds(t)}" : FormatErcSeconds(timer);
        return string.Format(StringConstants.DriveDetails_SctErcValue, seconds);
    }

    /// <summary>
    /// One decimal in the current culture, so the decimal separator may be a comma.
    /// </summary>
    private static string FormatErcSeconds(int timer) => (timer * ERC_TIMER_UNIT_SECONDS).ToString("0.0", CultureInfo.CurrentCulture);

    /// <summary>ATA Security: locked, frozen, or enabled/supported and not frozen.</summary>
    private static CapabilityView FormatSecurity(AtaDriveInfo ata)
    {
        // Row hides the empty value behind the not-supported text.
        if (!ata.IsSecuritySupported)
            return Row(StringConstants.DriveDetails_AtaSecurity, string.Empty, false, StringConstants.DriveDetails_AtaSecurityTooltip);

        // Locked wins over frozen. Only a drive that is neither locked nor frozen gets the
        // enabled-or-supported text, followed by the not-frozen text.
        var value = ata.IsSecurityLocked ? StringConstants.DriveDetails_SecurityLockedValue
            : ata.IsSecurityFrozen ? StringConstants.DriveDetails_SecurityFrozenValue
            : (ata.IsSecurityEnabled ? StringConstants.DriveDetails_FeatureEnabled : StringConstants.DriveDetails_CapabilitySupported)
            + SEPARATOR + StringConstants.DriveDetails_SecurityNotFrozenValue;

        // A frozen drive that isn't locked gets the tooltip explaining the frozen state.
        var tooltip = ata.IsSecurityFrozen && !ata.IsSecurityLocked
            ? StringConstants.DriveDetails_SecurityFrozenTooltip : StringConstants.DriveDetails_AtaSecurityTooltip;
        // Only a locked drive is marked as a warning.
        return new(StringConstants.DriveDetails_AtaSecurity, value, true, tooltip) { IsWarning = ata.IsSecurityLocked };
    }

    private static string FormatSecurityErase(AtaDriveInfo ata)
    {
        // Describes enhanced erase in preference to normal erase when the drive supports it,
        // taking that mode's time and open-ended flag.
        var (name, minutes, openEnded) = ata.IsEnhancedEraseSupported
            ? (StringConstants.DriveDetails_SecurityEraseEnhanced, ata.EnhancedSecurityEraseMinutes, ata.IsEnhancedSecurityEraseTimeOpenEnded)
            : (StringConstants.DriveDetails_SecurityEraseNormal, ata.SecurityEraseMinutes, ata.IsSecurityEraseTimeOpenEnded);

        // Zero minutes gives the erase name alone, with no time.
        if (minutes == 0)
            return name;

        // An open-ended time takes the 'over' format string; otherwise the plain minutes format.
        return name + SEPARATOR + string.Format(
            openEnded ? StringConstants.DriveDetails_SecurityEraseMinutesOver : StringConstants.DriveDetails_SecurityEraseMinutes,
            minutes.ToString("N0", CultureInfo.CurrentCulture));
    }

    private static CapabilityView Sanitize(AtaDriveInfo ata)
    {
        var modes = new[]
        {
            ata.IsSanitizeBlockEraseSupported ? StringConstants.DriveDetails_BlockErase : null,
            ata.IsSanitizeCryptoScrambleSupported ? StringConstants.DriveDetails_CryptoErase : null,
            ata.IsSanitizeOverwriteSupported ? StringConstants.DriveDetails_Overwrite : null
        }.Where(it => it != null).ToList();

        // With no modes the row is unsupported; otherwise the modes are joined for display and
        // also kept in Modes.
        return modes.Count > 0
            ? new(StringConstants.DriveDetails_Sanitize, string.Join(", ", modes), true, StringConstants.DriveDetails_AtaSanitizeTooltip) { Modes = modes }
            : Row(StringConstants.DriveDetails_Sanitize, string.Empty, false, StringConstants.DriveDetails_AtaSanitizeTooltip);
    }

    /// <summary>
    /// Null when the attribute is missing or reserved, so callers omit the row rather than show
    /// zero.
    /// </summary>
    private static long? GetCount(DeviceDetails details, byte id) =>
        Find(details, id) is { } attribute ? ToCount(id, attribute.RawValue) : null;

    /// <summary>
    /// The count held in an attribute's raw value: reallocated sectors and command timeouts in its
    /// low 16 bits, every other counter in its low 32 bits.
    /// </summary>
    private static long ToCount(byte id, long raw) =>
        id is REALLOCATED_SECTORS_ID or COMMAND_TIMEOUTS_ID ? raw & LOG_HOURS_RING : raw & uint.MaxValue;

    /// <summary>The reported uncorrectable errors and command timeouts the drive has counted.</summary>
    public static string FormatErrorHistory(DeviceDetails details)
    {
        // Returns null, not empty, for missing details or for drives that carry NVMe SMART data.
        if (details is null || details.HasNvmeSmartAttributes)
            return null;

        // Only attributes 187 and 188 with a non-zero masked count make a line, in attribute
        // order.
        var lines = details.SmartAttributes
            .Where(IsErrorHistory)
            .Select(it => string.Format(
                it.Id == REPORTED_UNCORRECTABLE_ID ? StringConstants.DriveDetails_ErrorHistory_ReportedUncorrectable : StringConstants.DriveDetails_ErrorHistory_CommandTimeouts,
                ToCount(it.Id, it.RawValue).ToString("N0", CultureInfo.CurrentCulture)))
            .ToList();

        // Null when neither counter has a non-zero count.
        return lines.Count > 0 ? string.Join(SEPARATOR, lines) : null;
    }

    /// <summary>The firmware flags the attribute, or it shows that errors have happened already.</summary>
    public static bool HasWarning(SmartAttributeInfo attribute) => attribute.IsFlagged || IsErrorHistory(attribute);

    /// <summary>
    /// Command timeouts show the masked 16-bit count. Other attributes show their preformatted raw
    /// value, localized to the temperature scale when one is given.
    /// </summary>
    public static string FormatDecodedValue(SmartAttributeInfo attribute, TemperatureScale? scale) => attribute.Id switch
    {
        COMMAND_TIMEOUTS_ID => ToCount(attribute.Id, attribute.RawValue).ToString("N0", CultureInfo.CurrentCulture),
        _ => scale is { } value ? Temperatures.Localize(attribute.FormattedRawValue, value) : attribute.FormattedRawValue
    };

    /// <summary>
    /// History exists only for the two error IDs and only when the masked count is above zero.
    /// </summary>
    private static bool IsErrorHistory(SmartAttributeInfo attribute) =>
        attribute.Id is REPORTED_UNCORRECTABLE_ID or COMMAND_TIMEOUTS_ID && ToCount(attribute.Id, attribute.RawValue) > 0;

    /// <summary>
    /// Reserved Not_In_Use entries are skipped, so a placeholder with the same ID is never read as
    /// the counter; if an ID repeats, the first match wins.
    /// </summary>
    private static SmartAttributeInfo Find(DeviceDetails details, byte id) =>
        details?.SmartAttributes.FirstOrDefault(it => it.Id == id && it.Name != NOT_IN_USE_NAME);
}
