/*
 * Uppercases any bound value's text, one-way.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace SelmeZa.UI.Converters;

public class StringToUpperConverter : IValueConverter
{
    /// <summary>
    /// Null gives null. Uppercasing follows the culture, so Turkish turns "i" into "İ".
    /// </summary>
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => value?.ToString()?.ToUpper(culture ?? CultureInfo.CurrentCulture);

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
