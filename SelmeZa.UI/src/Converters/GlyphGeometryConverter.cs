using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace SelmeZa.UI.Converters;

/// <summary>
/// Turns a glyph (text, font family, font weight) into its outline geometry, so a Path can draw it.
/// </summary>
public class GlyphGeometryConverter : IMultiValueConverter
{
    public static readonly GlyphGeometryConverter Instance = new();

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        if (values.Count == 0 || values[0]?.ToString() is not { Length: > 0 } text)
            return null;

        var family = values.Count > 1 && values[1] is FontFamily f ? f : FontFamily.Default;
        var weight = values.Count > 2 && values[2] is FontWeight w ? w : FontWeight.Normal;
        var formatted = new FormattedText(text, culture, FlowDirection.LeftToRight,
            new Typeface(family, FontStyle.Normal, weight), 12, Brushes.Black);
        return formatted.BuildGeometry(new Point(0, 0));
    }
}
