using System.Globalization;
using Avalonia.Data.Converters;

namespace SelmeZa.UI.Converters;

/// <summary>
/// A unix time in seconds as the local date and time.
/// </summary>
public class DateTimeOffsetConverter : IValueConverter
{
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => value is long seconds && seconds > 0
            ? DateTimeOffset.FromUnixTimeSeconds(seconds).ToLocalTime().ToString("g", culture ?? CultureInfo.CurrentCulture)
            : "";

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
