/*
 * Formats a duration for the statistics card, one-way.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using Humanizer;

namespace SelmeZa.UI.Converters;

/// <summary>
/// A duration in seconds as words, e.g. "2 hours, 5 minutes".
/// </summary>
public class StatisticsCardTimeConverter : IValueConverter
{
    /// <summary>
    /// Precision 2 keeps the two largest units, so 7530 seconds reads as 2 hours, 5 minutes and the
    /// 30 seconds are dropped; null gives null.
    /// </summary>
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => value == null ? null : TimeSpan.FromSeconds(System.Convert.ToDouble(value, CultureInfo.InvariantCulture)).Humanize(2, culture, minUnit: Humanizer.Localisation.TimeUnit.Second);

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
