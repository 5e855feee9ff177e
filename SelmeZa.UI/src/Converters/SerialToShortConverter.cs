using System.Globalization;
using Avalonia.Data.Converters;

namespace SelmeZa.UI.Converters;

/// <summary>
/// Keeps the last eight characters of a long serial number, prefixed with an ellipsis.
/// </summary>
public class SerialToShortConverter : IValueConverter
{
    private const int MAX_LENGTH = 8;

    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => value is string serial && serial.Trim().Length > MAX_LENGTH ? "…" + serial.Trim()[^MAX_LENGTH..] : value;

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
