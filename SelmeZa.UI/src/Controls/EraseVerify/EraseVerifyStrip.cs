/*
 * Avalonia control that paints one animation frame as a row of rounded squares with a text tag
 * above them. Measuring and drawing both use CellSize, so cells scale with width and the control's
 * height is the tag band plus one cell. Each square's color comes from its cell kind through the
 * color properties, and sweeping cells are blended between the data and active colors by their
 * level. The tag shows either the signature hex text or an equal-length run of zeros, slid
 * sideways by the frame's marker.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.TextFormatting;
using SelmeZa.BL.Erase.Check;
using System;
using System.Globalization;
using System.Linq;
using Typeface = Avalonia.Media.Typeface;

namespace SelmeZa.UI.Controls.EraseVerify;

public sealed class EraseVerifyStrip : Control
{
    const double TAG_HEIGHT = 22;
    const double GAP_RATIO = 0.28;
    const double RADIUS_RATIO = 0.20;
    const double DEFAULT_WIDTH = 640;

    /// <summary>
    /// One "00" per signature byte, space-joined, so the zeros tag has the same layout as the hex
    /// signature text.
    /// </summary>
    static readonly string __ZerosText = string.Join(" ", Enumerable.Repeat("00", EraseSignature.Bytes.Length));

    public static readonly StyledProperty<EraseVerifyFrame?> FrameProperty =
        AvaloniaProperty.Register<EraseVerifyStrip, EraseVerifyFrame?>(nameof(Frame));

    public static readonly StyledProperty<Color> DataColorProperty =
        AvaloniaProperty.Register<EraseVerifyStrip, Color>(nameof(DataColor),
            Color.FromRgb(0x46, 0x46, 0x46));

    public static readonly StyledProperty<Color> EmptyColorProperty =
        AvaloniaProperty.Register<EraseVerifyStrip, Color>(nameof(EmptyColor),
            Color.FromRgb(0x29, 0x29, 0x29));

    public static readonly StyledProperty<Color> ActiveColorProperty =
        AvaloniaProperty.Register<EraseVerifyStrip, Color>(nameof(ActiveColor),
            Color.FromRgb(0xA4, 0x9D, 0xF5));

    public static readonly StyledProperty<Color> ScanColorProperty =
        AvaloniaProperty.Register<EraseVerifyStrip, Color>(nameof(ScanColor),
            Color.FromRgb(0xE1, 0xE1, 0xE1));

    public static readonly StyledProperty<Color> VerifiedColorProperty =
        AvaloniaProperty.Register<EraseVerifyStrip, Color>(nameof(VerifiedColor),
            Color.FromRgb(0x34, 0xD3, 0xA6));

    public static readonly StyledProperty<Color> ZerosColorProperty =
        AvaloniaProperty.Register<EraseVerifyStrip, Color>(nameof(ZerosColor),
            Color.FromRgb(0xAF, 0xAF, 0xAF));

    static EraseVerifyStrip()
    {
        // Without this, setting Frame or a color would not redraw the control.
        AffectsRender<EraseVerifyStrip>(
            FrameProperty,
            DataColorProperty,
            EmptyColorProperty,
            ActiveColorProperty,
            ScanColorProperty,
            VerifiedColorProperty,
            ZerosColorProperty);
    }

    public EraseVerifyFrame? Frame
    {
        get => GetValue(FrameProperty);
        set => SetValue(FrameProperty, value);
    }

    public Color DataColor
    {
        get => GetValue(DataColorProperty);
        set => SetValue(DataColorProperty, value);
    }

    public Color EmptyColor
    {
        get => GetValue(EmptyColorProperty);
        set => SetValue(EmptyColorProperty, value);
    }

    public Color ActiveColor
    {
        get => GetValue(ActiveColorProperty);
        set => SetValue(ActiveColorProperty, value);
    }

    public Color ScanColor
    {
        get => GetValue(ScanColorProperty);
        set => SetValue(ScanColorProperty, value);
    }

    public Color VerifiedColor
    {
        get => GetValue(VerifiedColorProperty);
        set => SetValue(VerifiedColorProperty, value);
    }

    public Color ZerosColor
    {
        get => GetValue(ZerosColorProperty);
        set => SetValue(ZerosColorProperty, value);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // An unbounded width, as in a horizontal stack, falls back to 640, giving a height of 22
        // plus about 10.9.
        var width = double.IsInfinity(availableSize.Width) ? DEFAULT_WIDTH : availableSize.Width;
        return new Size(width, TAG_HEIGHT + CellSize(width));
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);

        // With no frame, or a zero width, nothing is drawn.
        if (Frame is not { } frame)
        {
            return;
        }

        var cell = CellSize(Bounds.Width);
        if (cell <= 0)
        {
            return;
        }

        // For a width of 586 the cell is 10, the gap 2.8 and the corner radius 2, so cell n starts
        // at x = 12.8 × n under the 22-unit tag band.
        var slot = cell * GAP_RATIO;
        var radius = cell * RADIUS_RATIO;

        for (var index = 0; index < frame.Cells.Length; index++)
        {
            var rect = new Rect(index * (cell + slot), TAG_HEIGHT, cell, cell);
            context.DrawRectangle(new ImmutableSolidColorBrush(CellColor(frame.Cells[index])), null, rect, radius, radius);
        }

        DrawTag(context, frame);
    }

    void DrawTag(DrawingContext context, EraseVerifyFrame frame)
    {
        if (frame.Tag == EraseVerifyTagKind.None)
        {
            return;
        }

        // A signature tag uses the active color; the zeros tag uses its own color.
        var signature = frame.Tag == EraseVerifyTagKind.Signature;
        var text = new FormattedText(
            signature ? EraseSignature.HexText : __ZerosText,
            CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight,
            new Typeface(TextElement.GetFontFamily(this)),
            TextElement.GetFontSize(this),
            new ImmutableSolidColorBrush(signature ? ActiveColor : ZerosColor));

        // Marker 0 puts the text at x = 0, and the last byte index puts its right edge at the
        // control's right edge; a text wider than the control stays at 0.
        var share = frame.TagMarker / (double)(EraseSignature.Bytes.Length - 1);
        context.DrawText(text, new Point(share * Math.Max(0, Bounds.Width - text.Width), 0));
    }

    static double CellSize(double width) => width / 58.6;

    /// <summary>
    /// Kinds not listed here fall back to the data color.
    /// </summary>
    Color CellColor(EraseVerifyCell cell) => cell.Kind switch
    {
        EraseVerifyCellKind.Empty => EmptyColor,
        EraseVerifyCellKind.Sweep => Lerp(DataColor, ActiveColor, cell.Level),
        EraseVerifyCellKind.Marked => ActiveColor,
        EraseVerifyCellKind.Scanned => ScanColor,
        EraseVerifyCellKind.Checked => VerifiedColor,
        _ => DataColor
    };

    static Color Lerp(Color from, Color to, double share) => Color.FromArgb(
        Mix(from.A, to.A, share),
        Mix(from.R, to.R, share),
        Mix(from.G, to.G, share),
        Mix(from.B, to.B, share));

    /// <summary>
    /// Level 0 gives the first color and 1 the second; halfway from 0x46 to 0xA4 gives 70 + 94 ×
    /// 0.5 = 117.
    /// </summary>
    static byte Mix(byte from, byte to, double share) => (byte)Math.Round(from + (to - from) * share);
}
