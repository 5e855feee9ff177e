/*
 * Supplies a fallback for blank text in one-way bindings.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace SelmeZa.UI.Converters;

/// <summary>
/// Empty text is replaced by the parameter.
/// </summary>
public class EmptyStringToDefaultValueConverter : IValueConverter
{
    /// <summary>
    /// Null and whitespace-only text both count as blank. Any other value, string or not, is
    /// returned untouched and is not trimmed.
    /// </summary>
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => string.IsNullOrWhiteSpace(value?.ToString()) ? parameter : value;

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
