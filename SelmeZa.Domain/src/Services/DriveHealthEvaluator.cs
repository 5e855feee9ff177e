/*
 * Two public entry points take either a state reading or a gathered details object, choose the
 * NVMe or the ATA path, and pass only the parts that path needs to a private evaluator. Each
 * evaluator either stops early through Unrated with one Unknown reason, or collects reasons into a
 * list that Rated turns into the verdict. Reason and Text build each entry and its string
 * arguments. Nothing is shared between calls except the cached Unknown result for null input.
 */
namespace SelmeZa.Domain.Services;

using System.Globalization;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.Health;
using SelmeZa.Domain.Entities.Snapshots;

// Judges a drive's health from its NVMe health log or its ATA SMART data. The verdict is the worst
// severity among the reasons, Good when there are none, and Unknown when nothing could be read.
// Reasons with Unknown severity only explain why nothing could be judged.
public static class DriveHealthEvaluator
{
    // Percentage used from which endurance needs attention, and from which it is spent.
    private const int ATTENTION_PERCENTAGE_USED = 90;
    private const int EXHAUSTED_PERCENTAGE_USED = 100;

    // Spare within this many points above its threshold is near it.
    private const int SPARE_NEAR_MARGIN = 10;

    // NVMe spare values are percentages.
    private const int MAX_PERCENTAGE = 100;

    /// <summary>
    /// Attributes carrying this name are skipped before any threshold or raw value check.
    /// </summary>
    private const string NOT_IN_USE_NAME = "Not_In_Use";

    /// <summary>
    /// Returned for null input; unlike Unrated it carries no reason at all.
    /// </summary>
    private static readonly HealthAssessment __Unknown = new(DriveHealthVerdict.Unknown, []);

    public static HealthAssessment Evaluate(DriveStateReading reading)
    {
        if (reading is null)
            return __Unknown;

        // NVMe is chosen when a health log exists or the bus reports NVMe even without one, in
        // which case EvaluateNvme reports HealthUnreadable; readings never claim to be hidden by a
        // bridge.
        if (reading.NvmeHealth is not null || reading.Identity?.BusType == StorageBusType.Nvme)
            return EvaluateNvme(reading.NvmeHealth, false);

        // Any other reading, including one with no identity, goes down the ATA path, and a USB
        // section only affects which unreadable reason is given.
        return EvaluateAta(reading.AtaAttributes, reading.Ata, reading.AtaLogs, reading.Usb is not null);
    }

    public static HealthAssessment Evaluate(DeviceDetails details)
    {
        if (details is null)
            return __Unknown;

        // A null bridge compares as not hiding, so HiddenByBridge is reported only when a bridge
        // is known to hide the NVMe drive and no health data came through.
        if (details.IsNvmeDevice || details.Health is not null)
            return EvaluateNvme(details.Health, details.UsbBridge?.HidesNvmeDrive == true);

        return EvaluateAta(details.SmartAttributes, details.Ata, details.AtaLogs, details.Usb is not null);
    }

    private static HealthAssessment EvaluateNvme(NvmeHealthInfo health, bool isHiddenByBridge)
    {
        if (health is null)
            return Unrated(isHiddenByBridge ? HealthReasonCode.HiddenByBridge : HealthReasonCode.HealthUnreadable);

        // Spare above 100 or a negative used percentage rejects the whole log rather than judging
        // part of it; a used percentage above 100 is still accepted.
        if (health.AvailableSpare > MAX_PERCENTAGE || health.AvailableSpareThreshold > MAX_PERCENTAGE || health.PercentageUsed < 0)
            return Unrated(HealthReasonCode.InvalidData);

        var reasons = new List<HealthReason>();
        var warnings = health.CriticalWarning;
        var spare = health.AvailableSpare;
        var threshold = health.AvailableSpareThreshold;

        // Only the first matching spare check adds a reason, and a zero threshold leaves nothing
        // to compare against. Example: spare 15 with threshold 10 is not below it, so if the spare
        // warning bit is clear, 15 <= 10 + 10 gives SpareNearThreshold; spare 25 adds nothing.
        if (threshold == 0)
            reasons.Add(Reason(HealthReasonCode.NoSpareThreshold, DriveHealthVerdict.Unknown));
        else if (spare < threshold)
            reasons.Add(Reason(HealthReasonCode.SpareBelowThreshold, DriveHealthVerdict.Bad, Text(spare), Text(threshold)));
        else if (warnings.HasFlag(NvmeCriticalWarnings.SpareBelowThreshold))
            reasons.Add(Reason(HealthReasonCode.SpareBelowThresholdWarning, DriveHealthVerdict.Bad));
        else if (spare <= threshold + SPARE_NEAR_MARGIN)
            reasons.Add(Reason(HealthReasonCode.SpareNearThreshold, DriveHealthVerdict.NeedsAttention, Text(spare), Text(threshold)));

        // Unlike the spare checks, the remaining warning bits are tested independently, so several
        // of them can add reasons together.
        AddWarning(reasons, warnings, NvmeCriticalWarnings.ReliabilityDegraded, HealthReasonCode.ReliabilityDegraded, DriveHealthVerdict.Bad);
        AddWarning(reasons, warnings, NvmeCriticalWarnings.ReadOnlyMode, HealthReasonCode.ReadOnlyMode, DriveHealthVerdict.Bad);
        AddWarning(reasons, warnings, NvmeCriticalWarnings.VolatileBackupFailed, HealthReasonCode.VolatileBackupFailed, DriveHealthVerdict.NeedsAttention);
        AddWarning(reasons, warnings, NvmeCriticalWarnings.PersistentMemoryReadOnly, HealthReasonCode.PersistentMemoryReadOnly, DriveHealthVerdict.Bad);
        AddWarning(reasons, warnings, NvmeCriticalWarnings.TemperatureOutOfRange, HealthReasonCode.TemperatureOutOfRange, DriveHealthVerdict.NeedsAttention);

        if (health.MediaErrors > 0)
            reasons.Add(Reason(HealthReasonCode.MediaErrors, DriveHealthVerdict.NeedsAttention, health.MediaErrors.ToString(CultureInfo.InvariantCulture)));

        // Example: a value of 103 is at least 100 and gives EnduranceExhausted as Bad, 95 gives
        // EnduranceWearing, and 89 adds nothing.
        if (health.PercentageUsed >= EXHAUSTED_PERCENTAGE_USED)
            reasons.Add(Reason(HealthReasonCode.EnduranceExhausted, DriveHealthVerdict.Bad, Text(health.PercentageUsed)));
        else if (health.PercentageUsed >= ATTENTION_PERCENTAGE_USED)
            reasons.Add(Reason(HealthReasonCode.EnduranceWearing, DriveHealthVerdict.NeedsAttention, Text(health.PercentageUsed)));

        // An empty list still rates Good, because Rated appends Good before taking the maximum.
        return Rated(reasons);
    }

    private static HealthAssessment EvaluateAta(IReadOnlyList<SmartAttributeInfo> attributes, AtaDriveInfo ata, AtaHealthLogs logs, bool isUsb)
    {
        // Treating a null list as empty keeps the count check, the loop and the lookups below free
        // of null checks.
        attributes ??= [];

        // Only an ata record that explicitly says unsupported or disabled stops here; a null
        // record passes both checks.
        if (ata is { IsSmartSupported: false })
            return Unrated(HealthReasonCode.AtaSmartUnsupported);

        if (ata is { IsSmartEnabled: false })
            return Unrated(HealthReasonCode.AtaSmartDisabled);

        // With no attributes and no overall status there is nothing to judge; it counts as hidden
        // by a bridge only on USB with no ata record, otherwise as unreadable.
        if (attributes.Count == 0 && logs?.SmartStatusPassed is null)
            return Unrated(isUsb && ata is null ? HealthReasonCode.AtaSmartHiddenByBridge : HealthReasonCode.AtaSmartUnreadable);

        var reasons = new List<HealthReason>();

        // A null status adds nothing; only an explicit failure does.
        if (logs?.SmartStatusPassed == false)
            reasons.Add(Reason(HealthReasonCode.AtaSmartStatusFailed, DriveHealthVerdict.Bad));

        foreach (var attribute in attributes.Where(it => it.Name != NOT_IN_USE_NAME))
        {
            // For each attribute the first matching check wins, and a zero threshold skips both
            // threshold checks. Example: normalized 5, worst 5, threshold 10 gives only the Bad
            // reason, not the worst value one.
            if (attribute.Threshold > 0 && attribute.Normalized <= attribute.Threshold)
                reasons.Add(Reason(HealthReasonCode.AtaAttributeBelowThreshold, DriveHealthVerdict.Bad,
                    Text(attribute.Id), attribute.Name, Text(attribute.Normalized), Text(attribute.Threshold)));
            else if (attribute.Threshold > 0 && attribute.Worst <= attribute.Threshold)
                reasons.Add(Reason(HealthReasonCode.AtaAttributeWorstBelowThreshold, DriveHealthVerdict.NeedsAttention,
                    Text(attribute.Id), attribute.Name, Text(attribute.Worst), Text(attribute.Threshold)));
            else if (AtaSmartRules.IsCritical(attribute.Id) && attribute.RawValue > 0)
                reasons.Add(Reason(HealthReasonCode.AtaAttributeRawValue, DriveHealthVerdict.NeedsAttention,
                    Text(attribute.Id), attribute.Name, Text(attribute.RawValue)));
        }

        // Only the latest self-test is looked at, and its power-on hours become the argument.
        if (logs?.LastSelfTest is { Outcome: AtaSelfTestOutcome.Failed } selfTest)
            reasons.Add(Reason(HealthReasonCode.AtaSelfTestFailed, DriveHealthVerdict.Bad, Text(selfTest.PowerOnHours)));

        // A null wear result makes both lifted comparisons false, so no endurance reason is added.
        var wear = AtaSmartRules.FindWear(attributes, AtaSmartRules.IsHdd(attributes, ata));
        if (wear?.UsedPercentage >= EXHAUSTED_PERCENTAGE_USED)
            reasons.Add(Reason(HealthReasonCode.AtaEnduranceExhausted, DriveHealthVerdict.Bad, Text(wear.UsedPercentage)));
        else if (wear?.UsedPercentage >= ATTENTION_PERCENTAGE_USED)
            reasons.Add(Reason(HealthReasonCode.AtaEnduranceWearing, DriveHealthVerdict.NeedsAttention, Text(wear.UsedPercentage)));

        var temperatures = logs?.SctTemperatures;
        // The current temperature is compared only when it and a positive limit are both known;
        // being equal to the limit is not over it.
        if (AtaSmartRules.FindTemperature(attributes) is { } temperature
            && temperatures?.MaxOperatingLimit is { } limit and > 0
            && temperature > limit)
            reasons.Add(Reason(HealthReasonCode.AtaTemperatureOverLimit, DriveHealthVerdict.NeedsAttention, Text(temperature), Text(limit)));

        // A positive recorded over-limit count adds a reason even when the current temperature is
        // within the limit.
        if (temperatures?.OverLimitCount is { } overLimit and > 0)
            reasons.Add(Reason(HealthReasonCode.AtaTemperatureOverLimitHistory, DriveHealthVerdict.NeedsAttention, Text(overLimit)));

        return Rated(reasons);
    }

    private static void AddWarning(List<HealthReason> reasons, NvmeCriticalWarnings warnings, NvmeCriticalWarnings flag,
        HealthReasonCode code, DriveHealthVerdict severity)
    {
        if (warnings.HasFlag(flag))
            reasons.Add(Reason(code, severity));
    }

    /// <summary>
    /// Gives Unknown with a single Unknown reason naming why no judgement was made.
    /// </summary>
    private static HealthAssessment Unrated(HealthReasonCode code)
        => new(DriveHealthVerdict.Unknown, [Reason(code, DriveHealthVerdict.Unknown)]);

    // Good < NeedsAttention < Bad in the enum, so the worst severity is the largest one.
    private static HealthAssessment Rated(List<HealthReason> reasons)
        => new(reasons.Select(it => it.Severity).Append(DriveHealthVerdict.Good).Max(), reasons);

    private static HealthReason Reason(HealthReasonCode code, DriveHealthVerdict severity, params string[] args)
        => new(code, severity, args);

    /// <summary>
    /// Invariant formatting keeps argument text the same whatever the machine's culture is.
    /// </summary>
    private static string Text(long value) => value.ToString(CultureInfo.InvariantCulture);
}
