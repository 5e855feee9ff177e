using System.Globalization;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;

namespace SelmeZa.UI.Controls.TextBlocks.Trimming;

/// <summary>
/// Measures and shapes the collapsed text of the ellipsis trimmings with the line's typeface.
/// </summary>
internal static class MixedTypefaceTextFormatter
{
    public static double MeasureTextWidth(ReadOnlySpan<char> text, Typeface typeface, double fontSize, IBrush brush, FlowDirection flowDirection)
        => new FormattedText(text.ToString(), CultureInfo.CurrentCulture, flowDirection, typeface, fontSize, brush).WidthIncludingTrailingWhitespace;

    public static TextRun[] CreateShapedTextRuns(ReadOnlySpan<char> text, Typeface typeface, double fontSize,
                                                 TextRunProperties properties, FlowDirection flowDirection)
    {
        var options = new TextShaperOptions(typeface.GlyphTypeface, fontSize, (sbyte)(flowDirection == FlowDirection.RightToLeft ? 1 : 0), properties.CultureInfo);
        var shaped = TextShaper.Current.ShapeText(text.ToString().AsMemory(), options);
        return [new ShapedTextRun(shaped, properties)];
    }
}
