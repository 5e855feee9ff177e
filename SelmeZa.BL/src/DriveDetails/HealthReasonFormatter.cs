/*
 * Converts domain health reasons into localized display rows, each a HealthReasonView holding
 * text, tooltip and severity. The list overload maps each reason in input order through the
 * single-reason overload. That overload gets its text and tooltip from GetTextAndTooltip and
 * copies the severity unchanged. Numeric arguments arrive as invariant-culture strings; the
 * private helpers parse them back and reformat them for the current culture or the chosen
 * temperature scale. A code with no case in the switch throws rather than producing a blank row.
 */
using System.Globalization;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities.Health;

namespace SelmeZa.BL.DriveDetails;

/// <summary>
/// Turns the domain's structured health reasons into the display text + tooltip rows: the BL owns the
/// user-facing strings, the domain code carries only the code and its raw arguments.
/// </summary>
public static class HealthReasonFormatter
{
    /// <summary>Formats the reasons in order; null → empty.</summary>
    public static IReadOnlyList<HealthReasonView> Format(IEnumerable<HealthReason>? reasons, TemperatureScale scale = TemperatureScale.Celsius)
        => reasons?.Select(it => Format(it, scale)).ToList() ?? [];

    /// <summary>
    /// The scale matters only for the AtaTemperatureOverLimit code; every other code ignores it, so
    /// the Celsius default changes nothing for them.
    /// </summary>
    public static HealthReasonView Format(HealthReason reason, TemperatureScale scale = TemperatureScale.Celsius)
    {
        (string text, string tooltip) = GetTextAndTooltip(reason.Code, reason.Args, scale);
        // Severity is copied straight from the domain reason, so the view never re-ranks a reason;
        // only the wording is decided here.
        return new(text, tooltip, reason.Severity);
    }

    /// <summary>
    /// Each code reads its arguments by fixed position, so the producer and this switch must agree
    /// on order. The ATA attribute codes (below threshold, worst below threshold, raw value) skip
    /// args[0] and read from args[1]. A list shorter than the highest index a case reads fails at
    /// the indexer. A numeric argument that does not parse fails inside the helper that parses it.
    /// Codes without a case throw ArgumentOutOfRangeException, so adding an enum member needs a
    /// matching case here.
    /// </summary>
    private static (string Text, string Tooltip) GetTextAndTooltip(HealthReasonCode code, IReadOnlyList<string> args, TemperatureScale scale) => code switch
    {
        HealthReasonCode.HiddenByBridge => (StringConstants.DriveDetails_HealthReason_Bridge, StringConstants.DriveDetails_HealthUnavailableNote),
        HealthReasonCode.HealthUnreadable => (StringConstants.DriveDetails_HealthReason_Unreadable, StringConstants.DriveDetails_HealthUnavailableNote_Drive),
        HealthReasonCode.InvalidData => (StringConstants.DriveDetails_HealthReason_InvalidData, StringConstants.DriveDetails_HealthReason_InvalidDataTooltip),
        HealthReasonCode.SpareBelowThreshold => (string.Format(StringConstants.DriveDetails_HealthSpareBelowThreshold, args[0], args[1]), StringConstants.DriveDetails_CriticalWarning_SpareBelowThresholdDetail),
        HealthReasonCode.SpareBelowThresholdWarning => (StringConstants.DriveDetails_CriticalWarning_SpareBelowThreshold, StringConstants.DriveDetails_CriticalWarning_SpareBelowThresholdDetail),
        HealthReasonCode.SpareNearThreshold => (string.Format(StringConstants.DriveDetails_HealthReason_SpareNearThreshold, args[0], args[1]), StringConstants.DriveDetails_SpareCapacityAvailableTooltip),
        HealthReasonCode.NoSpareThreshold => (StringConstants.DriveDetails_HealthReason_NoSpareThreshold, StringConstants.DriveDetails_HealthReason_NoSpareThresholdTooltip),
        HealthReasonCode.ReliabilityDegraded => (StringConstants.DriveDetails_CriticalWarning_ReliabilityDegraded, StringConstants.DriveDetails_CriticalWarning_ReliabilityDegradedDetail),
        HealthReasonCode.ReadOnlyMode => (StringConstants.DriveDetails_CriticalWarning_ReadOnly, StringConstants.DriveDetails_CriticalWarning_ReadOnlyDetail),
        HealthReasonCode.MediaErrors => (FormatMediaErrors(args[0]), StringConstants.DriveDetails_MediaErrorsTooltip),
        HealthReasonCode.EnduranceWearing => (string.Format(StringConstants.DriveDetails_EnduranceUsed, args[0]), StringConstants.DriveDetails_PercentageUsedNote),
        HealthReasonCode.EnduranceExhausted => (string.Format(StringConstants.DriveDetails_HealthReason_EnduranceExhausted, args[0]), StringConstants.DriveDetails_PercentageUsedNote),
        HealthReasonCode.TemperatureOutOfRange => (StringConstants.DriveDetails_CriticalWarning_Temperature, StringConstants.DriveDetails_CriticalWarning_TemperatureDetail),
        HealthReasonCode.VolatileBackupFailed => (StringConstants.DriveDetails_CriticalWarning_VolatileBackupFailed, StringConstants.DriveDetails_CriticalWarning_VolatileBackupFailedDetail),
        HealthReasonCode.PersistentMemoryReadOnly => (StringConstants.DriveDetails_CriticalWarning_PersistentMemoryReadOnly, StringConstants.DriveDetails_CriticalWarning_PersistentMemoryReadOnlyDetail),
        HealthReasonCode.AtaAttributeBelowThreshold => (string.Format(StringConstants.Smart_HealthReason_BelowThreshold, args[1], args[2], args[3]), StringConstants.Smart_HealthReason_BelowThresholdTooltip),
        HealthReasonCode.AtaAttributeRawValue => (string.Format(StringConstants.Smart_HealthReason_RawValue, args[1], args[2]), StringConstants.Smart_HealthReason_RawValueTooltip),
        HealthReasonCode.AtaSmartStatusFailed => (StringConstants.Smart_HealthReason_StatusFailed, StringConstants.Smart_HealthReason_StatusFailedTooltip),
        HealthReasonCode.AtaSelfTestFailed => (string.Format(StringConstants.Smart_HealthReason_SelfTestFailed, FormatNumber(args[0])), StringConstants.Smart_HealthReason_SelfTestFailedTooltip),
        HealthReasonCode.AtaSmartHiddenByBridge => (StringConstants.Smart_HealthReason_HiddenByBridge, StringConstants.Smart_HealthReason_HiddenByBridgeTooltip),
        HealthReasonCode.AtaSmartUnsupported => (StringConstants.Smart_HealthReason_Unsupported, StringConstants.Smart_HealthReason_UnsupportedTooltip),
        HealthReasonCode.AtaSmartDisabled => (StringConstants.Smart_HealthReason_Disabled, StringConstants.Smart_HealthReason_DisabledTooltip),
        HealthReasonCode.AtaSmartUnreadable => (StringConstants.Smart_HealthReason_Unreadable, StringConstants.Smart_HealthReason_UnreadableTooltip),
        HealthReasonCode.AtaAttributeWorstBelowThreshold => (string.Format(StringConstants.Smart_HealthReason_WorstBelowThreshold, args[1], args[2], args[3]), StringConstants.Smart_HealthReason_WorstBelowThresholdTooltip),
        HealthReasonCode.AtaEnduranceWearing => (string.Format(StringConstants.DriveDetails_EnduranceUsed, args[0]), StringConstants.DriveDetails_AtaEnduranceTooltip),
        HealthReasonCode.AtaEnduranceExhausted => (string.Format(StringConstants.DriveDetails_HealthReason_EnduranceExhausted, args[0]), StringConstants.DriveDetails_AtaEnduranceTooltip),
        HealthReasonCode.AtaTemperatureOverLimit => (string.Format(StringConstants.Smart_HealthReason_TemperatureOverLimit, FormatTemperature(args[0], scale), FormatTemperature(args[1], scale)), StringConstants.Smart_HealthReason_TemperatureOverLimitTooltip),
        HealthReasonCode.AtaTemperatureOverLimitHistory => (string.Format(StringConstants.Smart_HealthReason_TemperatureOverLimitHistory, FormatNumber(args[0])), StringConstants.Smart_HealthReason_TemperatureOverLimitHistoryTooltip),
        _ => throw new ArgumentOutOfRangeException(nameof(code), code, null),
    };

    /// <summary>Formats a temperature (given in °C, the invariant form) in the user's chosen scale.</summary>
    private static string FormatTemperature(string celsius, TemperatureScale scale)
        => Temperatures.Format(double.Parse(celsius, CultureInfo.InvariantCulture), scale);

    /// <summary>Formats an integer with the current culture's grouping.</summary>
    private static string FormatNumber(string value) => long.Parse(value, CultureInfo.InvariantCulture).ToString("N0", CultureInfo.CurrentCulture);

    /// <summary>Formats a media-error count — up to 2¹²⁸−1, so read as <see cref="UInt128"/>, wider than any long.</summary>
    private static string FormatMediaErrors(string count)
    {
        // The count is parsed with the invariant culture because the domain writes it that way. A
        // negative or non-numeric string makes Parse throw instead of showing a wrong count.
        UInt128 errors = UInt128.Parse(count, CultureInfo.InvariantCulture);
        // Only an exact count of 1 uses the singular string; 0 and every larger count use the
        // plural form. ToString("N0") with no culture argument uses the current culture, so "1234"
        // is shown as "1,234" under en-US.
        return errors == UInt128.One
            ? StringConstants.DriveDetails_HealthMediaError
            : string.Format(StringConstants.DriveDetails_HealthMediaErrors, errors.ToString("N0"));
    }
}
