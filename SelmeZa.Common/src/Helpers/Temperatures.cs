/*
 * Converts Celsius values to the user's scale and formats them with a unit, as single values,
 * ranges, differences or measurements inside free text. The public formatters all take Celsius,
 * convert through ToScale and render through FormatNumber and Unit. The user's scale is read once
 * from the Windows locale measurement setting, falling back to the current region and then to
 * Celsius.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace SelmeZa.Common.Helpers
{
public static class Temperatures
{
    /// <summary>
    /// Lazy queries the locale only on first access, so later changes to the user's settings are
    /// not seen by this process.
    /// </summary>
    public static TemperatureScale UserScale => __UserScale.Value;
    private static readonly Lazy<TemperatureScale> __UserScale = new(ReadUserScale);

    public static string Format(double celsius, TemperatureScale scale = TemperatureScale.Celsius)
        => FormatNumber(ToScale(celsius, scale), scale) + " " + Unit(scale);

    /// <summary>"16–25 °C" / "61–77 °F".</summary>
    public static string FormatRange(double minCelsius, double maxCelsius, TemperatureScale scale = TemperatureScale.Celsius)
        => $"{FormatNumber(ToScale(minCelsius, scale), scale)}–{FormatNumber(ToScale(maxCelsius, scale), scale)} {Unit(scale)}";

    /// <summary>Delta (accuracy) — no offset: 10 °C ≈ 18 °F.</summary>
    public static string FormatDifference(double celsius, TemperatureScale scale = TemperatureScale.Celsius)
        => FormatNumber(scale == TemperatureScale.Fahrenheit ? celsius * 9d / 5d : celsius, scale) + " " + Unit(scale);

    /// <summary>
    /// Any scale other than Fahrenheit returns the value unchanged; 20 °C becomes 20 × 9 / 5 + 32 =
    /// 68 °F.
    /// </summary>
    public static double ToScale(double celsius, TemperatureScale scale)
        => scale == TemperatureScale.Fahrenheit ? celsius * 9d / 5d + 32d : celsius;

    /// <summary>
    /// Reduces paired °C/°F values to the chosen scale and, for Fahrenheit, rewrites every
    /// °C-only measurement in a string.
    /// </summary>
    private static readonly Regex BothScales = new(@"(-?\d+(?:\.\d+)?)°C/(-?\d+(?:\.\d+)?)°F", RegexOptions.Compiled);
    private static readonly Regex CelsiusOnly = new(@"(-?\d+(?:\.\d+)?) °C", RegexOptions.Compiled);

    public static string Localize(string text, TemperatureScale scale)
    {
        if (string.IsNullOrEmpty(text)) return text;

        // Paired values are handled first so "21°C/70°F" keeps its given Fahrenheit number; the "
        // °F" this emits is not matched by the Celsius-only pass.
        text = BothScales.Replace(text, it => scale == TemperatureScale.Fahrenheit ? it.Groups[2].Value + " °F" : it.Groups[1].Value + " °C");
        if (scale == TemperatureScale.Celsius) return text;
        // Invariant parsing matches the pattern's dot separator; "20 °C" becomes "68 °F".
        return CelsiusOnly.Replace(text, it => Format(double.Parse(it.Groups[1].Value, CultureInfo.InvariantCulture), scale));
    }

    private static string Unit(TemperatureScale scale) => scale == TemperatureScale.Fahrenheit ? "°F" : "°C";

    /// <summary>
    /// Adaptive: 0.1 °C steps for Celsius users, whole numbers for Fahrenheit users.
    /// </summary>
    private static string FormatNumber(double value, TemperatureScale scale)
        => scale == TemperatureScale.Fahrenheit
            ? Math.Round(value, MidpointRounding.AwayFromZero).ToString("0", CultureInfo.CurrentCulture)
            : value.ToString("0.#", CultureInfo.CurrentCulture);

    private static TemperatureScale ReadUserScale()
    {
        try
        {
            var buffer = new char[4];
            // A null locale name selects the user's default locale; the returned length counts the
            // terminating null, hence length - 1.
            var length = GetLocaleInfoEx(null, LOCALE_IMEASURE, buffer, buffer.Length);
            if (length > 0)
                return new string(buffer, 0, length - 1) == US_MEASUREMENT_SYSTEM
                    ? TemperatureScale.Fahrenheit
                    : TemperatureScale.Celsius;
            return RegionInfo.CurrentRegion.IsMetric ? TemperatureScale.Celsius : TemperatureScale.Fahrenheit;
        }
        catch (Exception)
        {
            // Any exception, such as the Windows library being unavailable on another platform,
            // yields Celsius.
            return TemperatureScale.Celsius;
        }
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetLocaleInfoEx")]
    private static extern int GetLocaleInfoEx(string localeName, int lcType, char[] data, int dataLength);

    private const int LOCALE_IMEASURE = 0x0000000D;
    private const string US_MEASUREMENT_SYSTEM = "1";
}
}
