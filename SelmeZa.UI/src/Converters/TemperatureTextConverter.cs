using System.Globalization;
using Avalonia.Data.Converters;
using SelmeZa.Common.Helpers;

namespace SelmeZa.UI.Converters;

/// <summary>
/// A temperature in degrees Celsius as text in the user's scale; text passes through.
/// </summary>
public class TemperatureTextConverter : IValueConverter
{
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture) => value switch
    {
        null => null,
        int celsius => Temperatures.Format(celsius, Temperatures.UserScale),
        double celsius => Temperatures.Format(celsius, Temperatures.UserScale),
        _ => value.ToString()
    };

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
