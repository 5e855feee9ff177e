/*
 * Formats a throughput for display, one-way.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using SelmeZa.Common;

namespace SelmeZa.UI.Converters;

/// <summary>
/// Bytes per second as text, e.g. "120.5 MB/s".
/// </summary>
public class SpeedToReadableStringConverter : IValueConverter
{
    /// <summary>
    /// Null gives null. Otherwise the value becomes a whole long first, then gets the same size
    /// formatting as SizeToHumanReadableConverter's one-decimal case, plus "/s".
    /// </summary>
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => value == null ? null : System.Convert.ToInt64(value, CultureInfo.InvariantCulture).ByteSizeToString(1) + "/s";

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
