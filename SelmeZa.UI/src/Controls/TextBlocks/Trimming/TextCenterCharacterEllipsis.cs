/*
 * Collapses a text line by joining the text of all its runs into one pooled character buffer and
 * keeping its first prefixLength characters. It then removes characters from the start of the rest
 * until the prefix and the remaining tail fit beside the ellipsis. The text pieces are measured
 * through MixedTypefaceTextFormatter and the ellipsis through FormattedText, and the collapsed
 * string is shaped into new runs with the stored run properties and flow direction. Lines no
 * longer than the prefix, or that already fit, come back as their original runs.
 */
using System;
using System.Linq;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;

namespace SelmeZa.UI.Controls.TextBlocks.Trimming;

/// <summary>
/// Collapses text by keeping a fixed prefix, followed by the ellipsis and as much of the remaining text's end as fits,
/// so that the ellipsis appears in the middle instead of at the end.
/// </summary>
internal class TextCenterCharacterEllipsis : TextCollapsingProperties
{
    private readonly string __Ellipsis;

    /// <summary>
    /// Number of leading characters that Collapse never removes; the buffer is sliced at this
    /// index.
    /// </summary>
    private readonly int __PrefixLength;

    /// <summary>
    /// Target width for the collapsed line, also reported through Width.
    /// </summary>
    private readonly double __Width;

    private readonly TextRunProperties __TextRunProperties;
    private readonly FlowDirection __FlowDirection;

    public TextCenterCharacterEllipsis(
        string ellipsis,
        int prefixLength,
        double width,
        TextRunProperties textRunProperties,
        FlowDirection flowDirection)
    {
        __Ellipsis = ellipsis;
        __PrefixLength = prefixLength;
        __Width = width;
        __TextRunProperties = textRunProperties;
        __FlowDirection = flowDirection;
    }

    public override double Width => __Width;

    public override TextRun Symbol => new TextCharacters(__Ellipsis, __TextRunProperties);

    public override FlowDirection FlowDirection => __FlowDirection;

    public override TextRun[] Collapse(TextLine textLine)
    {
        var totalLength = 0;
        foreach (var run in textLine.TextRuns)
            totalLength += run.Text.Length;
        // With no characters after the prefix there is nothing to trim, and this check keeps the
        // slice at __PrefixLength below inside the buffer.
        if (totalLength <= __PrefixLength)
            return textLine.TextRuns.ToArray();

        // Rent can return a larger array, so only the first totalLength characters are used
        // through allSpan, and the finally block hands the array back on every path.
        var all = System.Buffers.ArrayPool<char>.Shared.Rent(totalLength);
        try
        {
            var allSpan = all.AsSpan(0, totalLength);
            var offset = 0;

            foreach (var run in textLine.TextRuns)
            {
                run.Text.Span.CopyTo(allSpan.Slice(offset));
                offset += run.Text.Length;
            }

            var typeface = __TextRunProperties.Typeface;
            var fontSize = __TextRunProperties.FontRenderingEmSize;
            var brush = __TextRunProperties.ForegroundBrush;

            // Calculate ellipsis width
            var ellipsisWidth = GetEllipsisWidth(typeface, fontSize, brush);
            // Room left for prefix and tail once the ellipsis is reserved; this goes negative when
            // the ellipsis alone is wider than __Width.
            var availableWidth = __Width - ellipsisWidth;

            var front = allSpan.Slice(0, __PrefixLength);
            var back = allSpan.Slice(__PrefixLength);

            var frontWidth = MeasureTextWidth(front, typeface, fontSize, brush);
            var trailWidth = MeasureTextWidth(back, typeface, fontSize, brush);

            // For example, with __Width 100, ellipsis 12, prefix 30 and tail 50, the total of 80
            // is within 88, so the line is kept as it was.
            if (frontWidth + trailWidth <= availableWidth)
                return textLine.TextRuns.ToArray();

            // Removes one character from the start of the tail per pass and measures it again; the
            // prefix is never shortened, so a prefix wider than availableWidth leaves an empty
            // tail and the result is prefix plus ellipsis.
            while (back.Length > 0 && frontWidth + trailWidth > availableWidth)
            {
                back = back.Slice(1);
                trailWidth = MeasureTextWidth(back, typeface, fontSize, brush);
            }

            var collapsedText = string.Concat(front, __Ellipsis.AsSpan(), back);

            return MixedTypefaceTextFormatter.CreateShapedTextRuns(
                collapsedText.AsSpan(),
                typeface,
                fontSize,
                __TextRunProperties,
                __FlowDirection);
        }
        finally
        {
            System.Buffers.ArrayPool<char>.Shared.Return(all);
        }
    }

    private double MeasureTextWidth(
        ReadOnlySpan<char> text,
        Typeface typeface,
        double fontSize,
        IBrush brush)
    {
#pragma warning disable CS0618 // Type or member is obsolete
        return MixedTypefaceTextFormatter.MeasureTextWidth(
            text,
            typeface,
            fontSize,
            brush,
            __FlowDirection);
#pragma warning restore CS0618 // Type or member is obsolete
    }

    private double GetEllipsisWidth(
        Typeface typeface,
        double fontSize,
        IBrush brush)
    {
        // Measures the ellipsis as a FormattedText with the invariant culture and the stored flow
        // direction.
        var formattedText = new FormattedText(
            __Ellipsis,
            System.Globalization.CultureInfo.InvariantCulture,
            __FlowDirection,
            typeface,
            fontSize,
            brush);

        return formattedText.Width;
    }
}
