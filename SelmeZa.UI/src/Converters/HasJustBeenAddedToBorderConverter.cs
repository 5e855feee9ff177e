using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace SelmeZa.UI.Converters;

/// <summary>
/// A job added in the last seconds gets the accent border; others none.
/// </summary>
public class HasJustBeenAddedToBorderConverter : IValueConverter
{
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => value is true && Avalonia.Application.Current?.TryGetResource("AccentColor", null, out var brush) == true ? brush : Brushes.Transparent;

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
