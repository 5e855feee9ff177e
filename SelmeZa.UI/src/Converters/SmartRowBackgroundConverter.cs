/*
 * Gives SMART rows a background brush, using the same flag rule as AtaSmartConverters.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace SelmeZa.UI.Converters;

/// <summary>
/// A faint warning tint behind a flagged SMART row, none otherwise.
/// </summary>
public class SmartRowBackgroundConverter : IValueConverter
{
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        // Reusing HasWarning keeps a single flag rule; any result but true leaves the row
        // transparent.
        if (AtaSmartConverters.HasWarning.Convert(value, typeof(bool), null, culture) is not true)
            return Brushes.Transparent;

        // The resource may be a Color or a solid brush; a missing resource or any other kind falls
        // back to orange.
        var color = Application.Current?.TryGetResource("WarningColor", Application.Current.ActualThemeVariant, out var resource) == true
            ? resource switch { Color c => c, ISolidColorBrush b => b.Color, _ => Colors.Orange }
            : Colors.Orange;
        return new SolidColorBrush(color, 0.15);
    }

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
