/*
 * Collapses a text line by treating its last suffixLength characters as a suffix and everything
 * before them as a prefix, then fitting both around an ellipsis within a target width. Collapse
 * copies the runs into one pooled buffer. It first trims the suffix from its start until suffix
 * and ellipsis fit, then trims the prefix from its end into whatever width is left.
 * PadToExactWidth then inserts spaces before the ellipsis so the line reaches the target width,
 * and the result is shaped into runs with the stored properties. All widths are measured through
 * MixedTypefaceTextFormatter.
 */
using System;
using System.Linq;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;

namespace SelmeZa.UI.Controls.TextBlocks.Trimming;

/// <summary>
/// This class implements an implicit cut that conforms to the available text width in such a way that the prefix and suffix text
/// are aligned together as an ellipsis TextBlock.
/// </summary>
internal class TextSerialCharacterEllipsis : TextCollapsingProperties
{
    private readonly string __Ellipsis;

    /// <summary>
    /// Count of trailing characters kept as the suffix, which takes priority over the prefix when
    /// space runs short.
    /// </summary>
    private readonly int __SuffixLength;

    private readonly double __Width;

    private readonly TextRunProperties __TextRunProperties;
    private readonly FlowDirection __FlowDirection;

    public TextSerialCharacterEllipsis(
        string ellipsis,
        int suffixLength,
        double width,
        TextRunProperties textRunProperties,
        FlowDirection flowDirection)
    {
        __Ellipsis = ellipsis;
        __SuffixLength = suffixLength;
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
        // Text no longer than the suffix is returned unchanged, so the prefix computed below
        // always has at least one character.
        if (totalLength <= __SuffixLength)
            return textLine.TextRuns.ToArray();

        // Only the first totalLength characters of the rented array are used, and the finally
        // block returns it on every path.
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
            var ellipsisWidth = MeasureTextWidth(__Ellipsis.AsSpan(), typeface, fontSize, brush);

            // For example, 20 characters with __SuffixLength 6 give a 14-character prefix and the
            // last 6 characters as the suffix.
            var prefixLength = Math.Max(0, totalLength - __SuffixLength);
            var front = allSpan.Slice(0, prefixLength);
            var back = allSpan.Slice(prefixLength);

            var frontWidth = MeasureTextWidth(front, typeface, fontSize, brush);
            var backWidth = MeasureTextWidth(back, typeface, fontSize, brush);
            var availableWidth = __Width;
            // The fit test includes the ellipsis width, so a line that fits with the ellipsis
            // added is kept whole.
            if (frontWidth + backWidth + ellipsisWidth <= availableWidth)
                return textLine.TextRuns.ToArray();

            // First trim the suffix from its start
            while (back.Length > 0 &&
                  backWidth + ellipsisWidth > availableWidth)
            {
                back = back.Slice(1);
                backWidth = MeasureTextWidth(back, typeface, fontSize, brush);
            }

            // If still doesn't fit, trim the prefix from its end
            var availableForPrefix = Math.Max(0,
                availableWidth - ellipsisWidth - backWidth);

            // For example, with width 100, ellipsis 10 and suffix 40, characters come off the
            // prefix's end until it measures at most 50.
            while (front.Length > 0 &&
                  frontWidth > availableForPrefix)
            {
                front = front[..^1];
                frontWidth = MeasureTextWidth(front, typeface, fontSize, brush);
            }

            var collapsedText = string.Concat(front, __Ellipsis.AsSpan(), back);

            return MixedTypefaceTextFormatter.CreateShapedTextRuns(
                PadToExactWidth(collapsedText, front, back, typeface, fontSize, brush).AsSpan(),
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

    /// <summary>
    /// Measures prefix, ellipsis and suffix again and fills any gap to __Width with spaces placed
    /// between the prefix and the ellipsis. The string comes back unchanged when it is within 0.1
    /// of the width or already at or past it.
    /// </summary>
    private string PadToExactWidth(string collapsedText,
        ReadOnlySpan<char> prefix,
        ReadOnlySpan<char> suffix,
        Typeface typeface,
        double fontSize,
        IBrush brush)
    {
        var prefixWidth = MeasureTextWidth(prefix, typeface, fontSize, brush);
        var suffixWidth = MeasureTextWidth(suffix, typeface, fontSize, brush);
        var ellipsisWidth = MeasureTextWidth(__Ellipsis.AsSpan(), typeface, fontSize, brush);

        var currentWidth = prefixWidth + ellipsisWidth + suffixWidth;
        
        // If we're close to the target width, don't add padding
        if (Math.Abs(currentWidth - __Width) < 0.1 || currentWidth >= __Width)
            return collapsedText;

        // Calculate space width and add padding
        var spaceWidth = MeasureTextWidth(" ".AsSpan(), typeface, fontSize, brush);
        // Avoids dividing by a space width of about zero.
        if (spaceWidth <= 0.01) return collapsedText;

        // For example, __Width 100, currentWidth 91 and a space width of 4 give 9 / 4 = 2.25,
        // which rounds to 2 spaces; Math.Round's default rounds halves to even.
        var additionalSpacesNeeded = (int)Math.Round(
            (__Width - currentWidth) / spaceWidth);

        var prefixStr = prefix.ToString();
        var suffixStr = suffix.ToString();

        // The padded result is built from the prefix and suffix pieces rather than from
        // collapsedText, so the spaces push the ellipsis and suffix toward the right edge.
        return prefixStr + new string(' ', Math.Max(0, additionalSpacesNeeded)) + 
               __Ellipsis + suffixStr;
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
}
