/*
 * Turns a bound value into an int, one-way.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace SelmeZa.UI.Converters;

public class ObjectToIntConverter : IValueConverter
{
    /// <summary>
    /// Null gives 0. Doubles round to the nearest even number, so 2.5 gives 2.
    /// </summary>
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => value == null ? 0 : System.Convert.ToInt32(value, CultureInfo.InvariantCulture);

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
