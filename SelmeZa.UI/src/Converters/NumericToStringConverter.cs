using System.Globalization;
using Avalonia.Data.Converters;

namespace SelmeZa.UI.Converters;

/// <summary>
/// A whole number to text and back; text that is no number converts back to null.
/// </summary>
public class NumericToStringConverter : IValueConverter
{
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => value == null ? "" : System.Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(culture ?? CultureInfo.CurrentCulture);

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => long.TryParse(value?.ToString(), NumberStyles.Integer, culture ?? CultureInfo.CurrentCulture, out var number) ? number : null;
}
