/*
 * Maps format names to RawFormat, pulls hours out of a raw SMART counter, and renders the six raw
 * bytes of an attribute as display text. Parse splits the value once into signed bytes and
 * little-endian 16-bit words, then dispatches on the format. The hour formats reuse GetHours, and
 * TempMinMax uses CheckTempWord and CheckTempRange to guess which bytes hold the current, minimum
 * and maximum temperatures. Numbers are formatted in invariant culture with comma grouping.
 */
using System;
using System.Buffers.Binary;
using System.Linq;

namespace SelmeZa.Infrastructure.Native.ATA.SMART.SmartCraft;

public static class RawFormatExtensions
{
    /// <summary>
    /// Converts a string value to its corresponding RawFormat enum value
    /// </summary>
    /// <param name="value">The string to convert</param>
    /// <returns>The corresponding RawFormat enum value, or the default format</returns>
    public static RawFormat FromString(string value)
    {
        // Matching is case-sensitive on the first token, so raw48:54 becomes raw48 while RAW48,
        // null or an unknown token give Default.
        var normalized = StripModifiersAndWhitespace(value)!;
        return normalized switch
        {
            "raw8" => RawFormat.Raw8,
            "raw16" => RawFormat.Raw16,
            "raw48" => RawFormat.Raw48,
            "hex48" => RawFormat.Hex48,
            "raw56" => RawFormat.Raw56,
            "hex56" => RawFormat.Hex56,
            "raw64" => RawFormat.Raw64,
            "hex64" => RawFormat.Hex64,
            "raw16(raw16)" => RawFormat.Raw16OptRaw16,
            "raw16(avg16)" => RawFormat.Raw16OptAvg16,
            "raw24(raw8)" => RawFormat.Raw24OptRaw8,
            "raw24/raw24" => RawFormat.Raw24DivRaw24,
            "raw24/raw32" => RawFormat.Raw24DivRaw32,
            "sec2hour" or "seconds" => RawFormat.Sec2Hour,
            "min2hour" or "minutes" => RawFormat.Min2Hour,
            "halfmin2hour" or "halfminutes" => RawFormat.HalfMin2Hour,
            "msec24hour32" => RawFormat.Msec24Hour32,
            "tempminmax" => RawFormat.TempMinMax,
            "temp10x" => RawFormat.Temp10X,
            _ => RawFormat.Default
        };
    }

    private static string StripModifiersAndWhitespace(string? value)
    {
        return string.IsNullOrWhiteSpace(value)
            ? string.Empty
            : value.Trim().Split([' ', ':'])[0];
    }

    /// <summary>
    /// Gets the hour value from the raw data using the specified format
    /// </summary>
    /// <param name="format">The raw data format</param>
    /// <param name="rawValue">The raw 48-bit value</param>
    /// <returns>The hour value extracted from the raw data</returns>
    public static long GetHours(this RawFormat format, long rawValue)
    {
        // Only these six formats are accepted and any other throws, which is why GetPowerOnHours
        // maps other formats to Raw48 first. Min2Hour divides the low 32 bits, e.g. 7200 minutes
        // give 120 hours, while Sec2Hour and HalfMin2Hour divide the whole value.
        return format switch
        {
            RawFormat.Raw48 => rawValue,
            RawFormat.Raw24OptRaw8 => rawValue & 0x00FFFFFF,
            RawFormat.Min2Hour => (rawValue & 0xFFFFFFFF) / 60,
            RawFormat.Sec2Hour => rawValue / 3600,
            RawFormat.HalfMin2Hour => rawValue / 120,
            RawFormat.Msec24Hour32 => rawValue & 0xFFFFFFFF,
            _ => throw new ArgumentException($"Invalid raw format for GetHours: {format}")
        };
    }

    /// <summary>
    /// Parses raw SMART data according to the specified format
    /// </summary>
    /// <param name="format">The raw data format to use</param>
    /// <param name="rawValue">The raw 48-bit value from SMART data</param>
    /// <returns>A user-friendly string representation of the parsed data</returns>
    public static string Parse(this RawFormat format, long rawValue)
    {
        // Bytes run least significant first and only the low six are used; as sbyte, bytes above
        // 0x7F read negative, which the temperature checks rely on, so unsigned uses mask with
        // 0xFF.
        var raw = new[]
        {
            (sbyte)(rawValue & 0xFF),
            (sbyte)((rawValue >> 8) & 0xFF),
            (sbyte)((rawValue >> 16) & 0xFF),
            (sbyte)((rawValue >> 24) & 0xFF),
            (sbyte)((rawValue >> 32) & 0xFF),
            (sbyte)((rawValue >> 40) & 0xFF)
        };

        // Each word joins two bytes with the low byte first, e.g. 0x34 and 0x01 give 0x0134, which
        // is 308; words range from 0 to 0xFFFF.
        int[] word =
        [
            (raw[0] & 0xFF) | ((raw[1] & 0xFF) << 8),
            (raw[2] & 0xFF) | ((raw[3] & 0xFF) << 8),
            (raw[4] & 0xFF) | ((raw[5] & 0xFF) << 8)
        ];

        // Raw8 and Raw16 print the most significant part first, and Raw24DivRaw24 splits at bit
        // 24, so 0x000002000005 shows 2/5. Temp10X reads word 0 as tenths, e.g. 253 gives 25.3°C.
        return format switch
        {
            RawFormat.Raw8 => $"{raw[5] & 0xFF} {raw[4] & 0xFF} {raw[3] & 0xFF} {raw[2] & 0xFF} {raw[1] & 0xFF} {raw[0] & 0xFF}",
            RawFormat.Raw16 => $"{word[2].ToUIString()} {word[1].ToUIString()} {word[0].ToUIString()}",
            RawFormat.Raw48 or RawFormat.Raw56 or RawFormat.Raw64 => rawValue.ToUIString(),
            RawFormat.Hex48 => "0x" + rawValue.ToString("x12"),
            RawFormat.Hex56 => "0x" + rawValue.ToString("x14"),
            RawFormat.Hex64 => "0x" + rawValue.ToString("x16"),
            RawFormat.Raw16OptRaw16 => BuildRaw16OptRaw16(word),
            RawFormat.Raw16OptAvg16 => BuildRaw16OptAvg16(word),
            RawFormat.Raw24OptRaw8 => GetHours(format, rawValue).ToUIString() + "h",
            RawFormat.Raw24DivRaw24 => ((int)(rawValue >> 24)).ToUIString() + "/" + ((int)(rawValue & 0x00FFFFFF)).ToUIString(),
            RawFormat.Raw24DivRaw32 => (rawValue >> 32).ToUIString() + "/" + (rawValue & 0xFFFFFFFF).ToUIString(),
            RawFormat.Min2Hour => GetHours(format, rawValue).ToUIString() + "h",
            RawFormat.Sec2Hour => GetHours(format, rawValue).ToUIString() + "h",
            RawFormat.HalfMin2Hour => GetHours(format, rawValue).ToUIString() + "h",
            RawFormat.Msec24Hour32 => GetHours(format, rawValue).ToUIString() + "h",
            RawFormat.TempMinMax => BuildTempMinMax(raw, word),
            RawFormat.Temp10X => CreateTemperatureString(word[0] / 10 + word[0] % 10 / 10.0),
            _ => rawValue.ToUIString()
        };
    }

    private static string BuildRaw16OptRaw16(int[] word)
    {
        var valueString = word[0].ToUIString();

        // With both upper words zero only word 0 is shown; otherwise word 2 and then word 1
        // follow, without grouping.
        if (word[1] == 0 && word[2] == 0)
            return valueString;

        return $"{valueString} {word[2]} {word[1]}";
    }

    private static string BuildRaw16OptAvg16(int[] word)
    {
        var valueString = word[0].ToUIString();

        // The average appears only when word 1 is non-zero, and word 2 is never used.
        if (word[1] == 0)
            return valueString;

        return valueString + " (Average " + word[1].ToUIString() + ")";
    }

    /// <summary>
    /// Tries known layouts in order and records the match in kind; lo and hi are one-element arrays
    /// that CheckTempRange fills when a byte pair brackets byte 0.
    /// </summary>
    private static string BuildTempMinMax(sbyte[] raw, int[] word)
    {
        var temp = raw[0];
        var lo = new sbyte[1];
        var hi = new sbyte[1];
        var width = CheckTempWord(word[0]);

        // Kinds 1 to 4 take the pair from bytes 2 and 3, then 1 and 2, then 2 and 4, then 2 and 3
        // again with a maximum of at least 40; negative kinds mean no layout fit.
        int kind;
        if (word[2] == 0)
        {
            if (word[1] == 0 && width != 0)
            {
                kind = 0;
            }
            else if (width != 0 && CheckTempRange(temp, raw[2], raw[3], lo, hi))
            {
                kind = 1;
            }
            else if (raw[3] == 0 && CheckTempRange(temp, raw[1], raw[2], lo, hi))
            {
                kind = 2;
            }
            else
            {
                kind = -1;
            }
        }
        else if (width != 0)
        {
            // ANDing the flags requires all three words to share a class: all within 0 to 0xFF, or
            // all readable as signed bytes.
            if ((width & CheckTempWord(word[1]) & CheckTempWord(word[2])) != 0 &&
                CheckTempRange(temp, raw[2], raw[4], lo, hi))
            {
                kind = 3;
            }
            else if (word[2] < 0x7FFF && CheckTempRange(temp, raw[2], raw[3], lo, hi) && hi[0] >= 40)
            {
                kind = 4;
            }
            else
            {
                kind = -2;
            }
        }
        else
        {
            kind = -3;
        }

        if (kind == 0)
            return CreateTemperatureString(temp);

        if (kind is >= 1 and <= 4)
            return CreateMinMaxTemperature(temp, lo[0], hi[0]);

        // With no layout matched, the non-zero bytes in order stand for current, minimum and
        // maximum; one or none shows byte 0 alone.
        var values = raw.Where(b => b != 0).ToArray();
        if (values.Length == 2)
            return CreateMinMaxTemperature(values[0], values[1], 0);
        if (values.Length >= 3)
            return CreateMinMaxTemperature(values[0], values[1], values[2]);
        return CreateTemperatureString(raw[0]);
    }

    /// <summary>
    /// Bit 0 marks a word within 0 to 0xFF, and bit 4 a word readable as a signed byte (0 to 0x7F
    /// or 0xFF80 to 0xFFFF).
    /// </summary>
    private static int CheckTempWord(int word)
    {
        if (word >= 0 && word <= 0x7f)
            return (1 << 4) | (1 << 0);
        if (word >= 0 && word <= 0xff)
            return 1 << 0;
        if (word is >= 0xFF80 and <= 0xffff)
            return 1 << 4;
        return 0;
    }

    private static bool CheckTempRange(sbyte t, sbyte ut1, sbyte ut2, sbyte[] lo, sbyte[] hi)
    {
        sbyte rLow = ut1;
        sbyte rHigh = ut2;

        if (rLow > rHigh)
        {
            (rLow, rHigh) = (rHigh, rLow);
        }

        // The pair must lie within -60 to 120 and bracket t, and a low of -1 with a high of 0 or
        // below is refused.
        if (-60 <= rLow && rLow <= t && t <= rHigh && rHigh <= 120 && !(rLow == -1 && rHigh <= 0))
        {
            lo[0] = rLow;
            hi[0] = rHigh;
            return true;
        }

        return false;
    }

    private static string CreateTemperatureString(double temperature)
    {
        // At most one decimal is shown, e.g. 25.3 shows 25.3°C/77.5°F.
        return temperature.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) +
               "°C/" + CelsiusToFahrenheit(temperature).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "°F";
    }

    private static string CreateTemperatureString(sbyte temperature)
    {
        // Fahrenheit is truncated, e.g. -1 gives 30.2, which shows as 30.
        return $"{temperature}°C/{(int)CelsiusToFahrenheit(temperature)}°F";
    }

    private static string CreateMinMaxTemperature(sbyte cur, sbyte min, sbyte max)
    {
        var tempString = "Cur: " + CreateTemperatureString(cur) + "\n";
        // Minimum and maximum appear only when above zero.
        if (min > 0)
            tempString += "Min: " + CreateTemperatureString(min) + "\n";
        if (max > 0)
            tempString += "Max: " + CreateTemperatureString(max);
        return tempString;
    }

    private static double CelsiusToFahrenheit(double celsius) => celsius * 9.0 / 5.0 + 32.0;

    /// <summary>
    /// Comma grouping in invariant culture, e.g. 1234567 shows 1,234,567.
    /// </summary>
    private static string ToUIString(this int value) => value.ToString("#,0.###", System.Globalization.CultureInfo.InvariantCulture);

    private static string ToUIString(this long value) => value.ToString("#,0.###", System.Globalization.CultureInfo.InvariantCulture);
}
