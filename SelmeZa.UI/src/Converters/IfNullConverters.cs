using System.Globalization;
using Avalonia.Data.Converters;

namespace SelmeZa.UI.Converters;

/// <summary>
/// Blank gives empty text for null, and otherwise passes the value through the converter given
/// as parameter.
/// </summary>
public static class IfNullConverters
{
    public static readonly IValueConverter Blank = new FuncValueConverter<object?, object?, object?>((value, parameter) =>
        value == null
            ? ""
            : parameter is IValueConverter converter
                ? converter.Convert(value, typeof(string), null, CultureInfo.CurrentCulture)
                : value);
}
