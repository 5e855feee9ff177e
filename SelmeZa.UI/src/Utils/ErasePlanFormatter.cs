/*
 * Builds the short text that describes an erase plan. A running sanitize shows only its name, and
 * a firmware mode shows its mode name, with the pattern added for sanitize overwrite. An overwrite
 * mode shows the preset or overwrite label followed by its list of passes. FormatTip is the
 * tooltip variant, and FormatRange describes which area a firmware erase covers.
 */
using SelmeZa.BL.Erase;
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;

namespace SelmeZa.UI.Utils;

public static class ErasePlanFormatter
{
    private const string MODE_SEPARATOR = ": ";
    private const string PASS_SEPARATOR = ", ";

    public static string Format(EraseSettings? settings, DeviceType deviceType)
    {
        if (settings is null)
            return string.Empty;

        if (settings.TracksRunningSanitize)
            return Str.Get("EraseMode_Sanitize");

        if (!settings.Mode.IsOverwrite())
            return FormatFirmware(settings, deviceType);

        // An overwrite plan with no passes gives an empty string. Passes zero, random and verify
        // give "<label>: 0x00, <random>, <verify>", with each pattern uppercased.
        if (settings.Passes is not { Count: > 0 } passes)
            return string.Empty;

        var steps = string.Join(PASS_SEPARATOR, settings.Passes.Select(FormatPass));

        return FormatMode(settings) + MODE_SEPARATOR + steps;
    }

    /// <summary>
    /// For a running sanitize, returns null when the mode has no sanitize action, and otherwise
    /// returns the firmware name. Any other case matches Format.
    /// </summary>
    public static string? FormatTip(EraseSettings? settings, DeviceType deviceType)
    {
        if (settings is null || !settings.TracksRunningSanitize)
            return Format(settings, deviceType);

        return settings.Mode.ToSanitizeAction() is null
            ? null
            : FormatFirmware(settings, deviceType);
    }

    /// <summary>
    /// SATA drives get their own sanitize text. Modes outside these cases give null.
    /// </summary>
    public static string? FormatRange(EraseMode mode, DeviceType deviceType) => mode switch
    {
        EraseMode.SecureErase         => Str.Get("EraseRange_SecureErase"),
        EraseMode.SecureEraseEnhanced => Str.Get("EraseRange_SecureEraseEnhanced"),
        _ when mode.IsFormatNvm()     => Str.Get("EraseRange_FormatNvm"),
        _ when mode.IsSanitize()      => Str.Get(deviceType == DeviceType.Sata ? "EraseRange_SanitizeSata" : "EraseRange_SanitizeNvme"),
        _                             => null
    };

    private static string FormatFirmware(EraseSettings settings, DeviceType deviceType)
    {
        var name = settings.Mode.GetName(deviceType);

        // Only SanitizeOverwrite with a pattern appends it: "a5" becomes "0xA5".
        return settings.Mode is EraseMode.SanitizeOverwrite && settings.Pattern is { } pattern
            ? name + MODE_SEPARATOR + "0x" + pattern.ToUpperInvariant()
            : name;
    }

    private static string FormatMode(EraseSettings settings) =>
        settings.Preset is ErasePlanPreset.Dod
            ? Str.Get("ErasePreset_Dod")
            : Str.Get("EraseMode_Overwrite");

    private static string FormatPass(ErasePass pass) => pass.Kind switch
    {
        ErasePassKind.Random => Str.Get("ErasePass_RandomByte"),
        ErasePassKind.Verify     => Str.Get("ErasePass_Verify"),

        _ => "0x" + pass.Pattern.ToUpperInvariant()
    };
}
