/*
 * Maps a boolean binding to a number, one-way.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace SelmeZa.UI.Converters;

/// <summary>
/// The parameter's number for true, 0 for false.
/// </summary>
public class BoolToDoubleConverter : IValueConverter
{
    /// <summary>
    /// Only a boxed true takes the number. The parameter is read with invariant culture, so "0.5"
    /// works in any locale, and no parameter gives 1.0.
    /// </summary>
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => value is true ? (parameter == null ? 1.0 : System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture)) : 0.0;

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
