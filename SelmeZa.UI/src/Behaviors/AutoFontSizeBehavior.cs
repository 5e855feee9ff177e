/*
 * Shrinks the attached TextBlock's font until its text fits on one line within the block's current
 * width. Every layout pass calls AdjustFontSize again. It measures the text unwrapped at the
 * current size and steps the size down by half a point until the end of the text falls inside the
 * bounds. It only ever lowers FontSize and never raises it back.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using TextAlignment = Avalonia.Media.TextAlignment;
using TextWrapping = Avalonia.Media.TextWrapping;

namespace SelmeZa.UI.Behaviors;

using Avalonia;
using Avalonia.Xaml.Interactivity;
using System;

class AutoFontSizeBehavior : Behavior<TextBlock>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject!.LayoutUpdated += OnLayoutUpdated;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject!.LayoutUpdated -= OnLayoutUpdated;
    }

    private void OnLayoutUpdated(object? sender, EventArgs e)
    {
        AdjustFontSize();
    }

    private void AdjustFontSize()
    {
        TextBlock? textBlock = AssociatedObject;
        if (textBlock == null)
            return;

        double fontSize = textBlock.FontSize;
        string? text = textBlock.Text;
        FontFamily fontFamily = textBlock.FontFamily;
        FontStyle fontStyle = textBlock.FontStyle;

        // Stops at 1, so the size never goes below 1. For example, at 14 with the text ending at
        // x=120 in a 100-wide block, it tries 13.5, 13 and so on until the end fits.
        while (fontSize > 1)
        {
            TextLayout textLayout = new TextLayout(
                text: text,
                typeface: new Typeface(fontFamily, fontStyle),
                fontSize: fontSize,
                foreground: Brushes.Black,
                textAlignment: TextAlignment.Left,
                textWrapping: TextWrapping.NoWrap
            );
            // The caret rectangle after the last character gives the unwrapped text width as its X
            // position. Null text counts as length 0.
            Rect rect = textLayout.HitTestTextPosition(text?.Length ?? 0);

            if (rect.X <= textBlock.Bounds.Width)
                break;

            fontSize -= 0.5;
        }

        textBlock.FontSize = fontSize;
    }
}
