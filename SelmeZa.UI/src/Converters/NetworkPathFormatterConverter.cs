using System.Globalization;
using Avalonia.Data.Converters;

namespace SelmeZa.UI.Converters;

/// <summary>
/// Shows a network path in its UNC form, e.g. "//server/share" as "\\server\share".
/// </summary>
public class NetworkPathFormatterConverter : IValueConverter
{
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => value is string path && (path.StartsWith("//") || path.StartsWith("\\\\")) ? path.Replace('/', '\\') : value;

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
