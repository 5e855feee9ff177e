/*
 * Scrolls the nearest ScrollViewer so that a control becomes visible when its attached IsExpanded
 * flag turns true. The class handler posts Reveal at Background priority, so it runs after the
 * expansion has been laid out. Reveal works out the smallest scroll that shows the control.
 * Animate then eases the offset there over 300 ms, one animation frame at a time. The static
 * ActiveScroll token is shared, so only the most recently started animation keeps stepping.
 */
using System;
using Avalonia;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace SelmeZa.UI.Behaviors;

public static class BringIntoViewOnExpand
{
    public static readonly AttachedProperty<bool> IsExpandedProperty =
        AvaloniaProperty.RegisterAttached<Control, bool>("IsExpanded", typeof(BringIntoViewOnExpand));

    private static readonly TimeSpan ScrollDuration = TimeSpan.FromMilliseconds(300);
    private static readonly CubicEaseInOut ScrollEasing = new CubicEaseInOut();

    // A shared token: starting a new scroll overwrites it, which cancels an in-flight animation.
    private static object? ActiveScroll;

    static BringIntoViewOnExpand()
    {
        IsExpandedProperty.Changed.AddClassHandler<Control>(OnIsExpandedChanged);
    }

    public static bool GetIsExpanded(Control control)
    {
        return control.GetValue(IsExpandedProperty);
    }

    public static void SetIsExpanded(Control control, bool value)
    {
        control.SetValue(IsExpandedProperty, value);
    }

    private static void OnIsExpandedChanged(Control control, AvaloniaPropertyChangedEventArgs e)
    {
        // The change is ignored before the control is loaded, so values set while the view is
        // being built do not cause a scroll.
        if (e.NewValue is true && control.IsLoaded)
        {
            Dispatcher.UIThread.Post(() => Reveal(control), DispatcherPriority.Background);
        }
    }

    private static void Reveal(Control control)
    {
        ScrollViewer? viewer = control.FindAncestorOfType<ScrollViewer>();
        if (viewer?.Content is not Visual content)
            return;

        TopLevel? topLevel = TopLevel.GetTopLevel(viewer);
        if (topLevel is null)
            return;

        // Position of the header in the scroll content's own coordinates.
        if (control.TranslatePoint(new Point(0, 0), content) is not Point headerTop)
            return;

        // The current offset is kept if the control is already fully visible. Otherwise the view
        // scrolls just far enough to show its bottom, but never past its top. For example, with
        // offset 0, top 500, height 50 and viewport 400, minTarget is 150 and the view scrolls to
        // 150. If the control is taller than the viewport, its top wins.
        double target = viewer.Offset.Y;
        double minTarget = headerTop.Y + control.Bounds.Height - viewer.Viewport.Height;
        double scrollTo = Math.Min(Math.Max(target, minTarget), headerTop.Y);

        if (scrollTo != target)
        {
            Animate(topLevel, viewer, target, scrollTo);
        }
    }

    private static void Animate(TopLevel topLevel, ScrollViewer viewer, double from, double to)
    {
        object scroll = new object();
        ActiveScroll = scroll;

        TimeSpan? start = null;
        void Step(TimeSpan now)
        {
            // A newer Animate call has replaced the token, so this chain stops without requesting
            // another frame.
            if (ActiveScroll != scroll)
                return;

            // The time of the first frame becomes the start, so progress runs from 0 to 1 over
            // ScrollDuration, whenever the first frame happens to come.
            start ??= now;
            double progress = Math.Min((now - start.Value) / ScrollDuration, 1);
            viewer.Offset = viewer.Offset.WithY(from + (to - from) * ScrollEasing.Ease(progress));

            if (progress < 1)
                topLevel.RequestAnimationFrame(Step);
        };

        topLevel.RequestAnimationFrame(Step);
    }
}
