/*
 * Compares a bound number against a threshold given as the parameter.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace SelmeZa.UI.Converters;

/// <summary>
/// True when the number is greater than the parameter.
/// </summary>
public class GreaterThanConverter : IValueConverter
{
    /// <summary>
    /// Null on either side gives false. Both sides go through invariant-culture conversion, so
    /// value 5 with "3" gives true, while non-numeric text throws.
    /// </summary>
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => value != null && parameter != null
           && System.Convert.ToDouble(value, CultureInfo.InvariantCulture) > System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
