using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace SelmeZa.UI.Controls;

/// <summary>
/// Renders a single zone-track bar: the bar is split into a base brush up to <see cref="WarningStart"/>,
/// then a "warning" brush from <see cref="WarningStart"/> up to <see cref="CriticalStart"/>, then a
/// "critical" brush from <see cref="CriticalStart"/> to the end of the bar.
/// </summary>
public class ZonedTrack : Control
{
    /// <summary>Fraction [0..1] of the bar width where the warning zone starts.</summary>
    public static readonly StyledProperty<double> WarningStartProperty =
        AvaloniaProperty.Register<ZonedTrack, double>(nameof(WarningStart), 1.0);

    /// <summary>Fraction [0..1] of the bar width where the critical zone starts (warning ends).</summary>
    public static readonly StyledProperty<double> CriticalStartProperty =
        AvaloniaProperty.Register<ZonedTrack, double>(nameof(CriticalStart), 1.0);

    /// <summary>Brush for the section below <see cref="WarningStart"/>.</summary>
    public static readonly StyledProperty<IBrush?> TrackBrushProperty =
        AvaloniaProperty.Register<ZonedTrack, IBrush?>(nameof(TrackBrush));

    /// <summary>Brush drawn from <see cref="WarningStart"/> up to <see cref="CriticalStart"/>.</summary>
    public static readonly StyledProperty<IBrush?> WarningBrushProperty =
        AvaloniaProperty.Register<ZonedTrack, IBrush?>(nameof(WarningBrush));

    /// <summary>Brush drawn from <see cref="CriticalStart"/> to the end of the bar.</summary>
    public static readonly StyledProperty<IBrush?> CriticalBrushProperty =
        AvaloniaProperty.Register<ZonedTrack, IBrush?>(nameof(CriticalBrush));

    /// <summary>Corner radius of the outer track shape.</summary>
    public static readonly StyledProperty<CornerRadius> CornerRadiusProperty =
        AvaloniaProperty.Register<ZonedTrack, CornerRadius>(nameof(CornerRadius));

    static ZonedTrack()
    {
        // Any change to these properties invalidates the visual, so Render runs again with the new
        // zones.
        AffectsRender<ZonedTrack>(
            WarningStartProperty,
            CriticalStartProperty,
            TrackBrushProperty,
            WarningBrushProperty,
            CriticalBrushProperty,
            CornerRadiusProperty);
    }

    public double WarningStart
    {
        get => GetValue(WarningStartProperty);
        set => SetValue(WarningStartProperty, value);
    }

    public double CriticalStart
    {
        get => GetValue(CriticalStartProperty);
        set => SetValue(CriticalStartProperty, value);
    }

    public IBrush? TrackBrush
    {
        get => GetValue(TrackBrushProperty);
        set => SetValue(TrackBrushProperty, value);
    }

    public IBrush? WarningBrush
    {
        get => GetValue(WarningBrushProperty);
        set => SetValue(WarningBrushProperty, value);
    }

    public IBrush? CriticalBrush
    {
        get => GetValue(CriticalBrushProperty);
        set => SetValue(CriticalBrushProperty, value);
    }

    public CornerRadius CornerRadius
    {
        get => GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    public override void Render(DrawingContext context)
    {
        // Drawing uses local coordinates from the origin, since Bounds.Position is the offset
        // within the parent.
        var bounds = new Rect(Bounds.Size);
        // Out-of-range values are clamped only when drawing, never when stored, so the properties
        // keep whatever was set. The defaults of 1.0 push both edges to the right end, leaving the
        // whole bar in the track brush.
        var warning = System.Math.Clamp(WarningStart, 0.0, 1.0);
        var warningX = bounds.Width * warning;
        // CriticalStart is clamped to at least the clamped WarningStart, so criticalX is never
        // left of warningX and the warning rectangle's width never goes negative. With
        // WarningStart 0.6 and CriticalStart 0.4 on a 200-wide bar, both edges land at 120 and the
        // warning zone is simply empty.
        var criticalX = bounds.Width * System.Math.Clamp(CriticalStart, warning, 1.0);

        // The three flat rectangles get their rounded ends from this clip rather than each being
        // rounded, so inner zone boundaries stay square.
        using (context.PushClip(new RoundedRect(bounds, CornerRadius)))
        {
            // A null brush leaves its zone unpainted.
            context.DrawRectangle(TrackBrush, pen: null, new Rect(0, 0, warningX, bounds.Height));
            context.DrawRectangle(WarningBrush, pen: null, new Rect(warningX, 0, criticalX - warningX, bounds.Height));
            context.DrawRectangle(CriticalBrush, pen: null, new Rect(criticalX, 0, bounds.Width - criticalX, bounds.Height));
        }
    }
}
