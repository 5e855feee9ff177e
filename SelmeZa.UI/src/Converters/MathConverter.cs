/*
 * Computes a number from a bound value and an arithmetic template, one-way.
 */
using System.Data;
using System.Globalization;
using Avalonia.Data.Converters;

namespace SelmeZa.UI.Converters;

/// <summary>
/// Evaluates the parameter as arithmetic with @VALUE standing for the bound number, e.g. "@VALUE-390".
/// </summary>
public class MathConverter : IValueConverter
{
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        // Null counts as 0.
        var number = System.Convert.ToDouble(value ?? 0, CultureInfo.InvariantCulture);
        if (parameter is not string expression)
            return number;

        // Invariant formatting keeps the decimal point a dot, which Compute expects. For example,
        // value 500 with "@VALUE-390" becomes "500-390", giving 110.
        var text = expression.Replace("@VALUE", number.ToString(CultureInfo.InvariantCulture));
        // Compute's result is turned back into a double.
        return System.Convert.ToDouble(new DataTable().Compute(text, null), CultureInfo.InvariantCulture);
    }

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
