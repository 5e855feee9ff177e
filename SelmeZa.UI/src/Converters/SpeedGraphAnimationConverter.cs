/*
 * Picks the speed graph's transition length from a boolean.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace SelmeZa.UI.Converters;

/// <summary>
/// The graph animates (200 ms) only while enabled.
/// </summary>
public class SpeedGraphAnimationConverter : IValueConverter
{
    /// <summary>
    /// Anything but a boxed true, null included, gives zero, so the graph jumps straight to new
    /// values.
    /// </summary>
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => value is true ? TimeSpan.FromMilliseconds(200) : TimeSpan.Zero;

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
