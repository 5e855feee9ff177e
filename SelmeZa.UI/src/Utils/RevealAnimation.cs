/*
 * Two attached-property helpers. Setting RevealAnimation.IsRevealed to true hides the control and,
 * once layout has run, plays a staggered fade and 4px slide on its rows: DataGrid rows in index
 * order, an ItemsControl's panel children, a panel's children, or the control itself. After that
 * the host's local opacity is cleared. An armed DataGrid also animates rows it loads shortly after
 * arming, and PlayingRows keeps any row from running two animations at once. ScrollActivityTracker
 * adds the "scrolling" class while a ScrollViewer moves vertically and removes it one second after
 * the last movement, using one timer per viewer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.VisualTree;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;

namespace SelmeZa.UI.Utils;

/// <summary>
/// Reveals a view with a short one-way fade-in and 4px vertical settle.
/// </summary>
public static class RevealAnimation
{
    /// <summary>
    /// Only a change to true has an effect; setting it back to false does not hide or undo
    /// anything.
    /// </summary>
    public static readonly AttachedProperty<bool> IsRevealedProperty =
        AvaloniaProperty.RegisterAttached<Control, bool>(
            "IsRevealed",
            typeof(RevealAnimation),
            false);

    static readonly TimeSpan Duration = TimeSpan.FromMilliseconds(220);
    static readonly TimeSpan StepDelay = TimeSpan.FromMilliseconds(20);
    /// <summary>
    /// With 20 ms per step capped at 6 steps, row 0 starts at once, row 3 after 60 ms, and every
    /// row from 6 on after 120 ms.
    /// </summary>
    const int STAGGERED_ROWS = 6;
    /// <summary>
    /// Negative, so rows start 4px up and settle down to their layout position.
    /// </summary>
    const double SLIDE_DISTANCE = -4;
    /// <summary>
    /// Rows the grid loads within this time after arming are animated as they appear; later ones,
    /// such as rows created while scrolling, show without animation.
    /// </summary>
    static readonly TimeSpan LoadingRowWindow = TimeSpan.FromMilliseconds(400);
    /// <summary>
    /// Keyed weakly so an armed grid can still be collected, and stays armed when re-attached.
    /// </summary>
    static readonly System.Runtime.CompilerServices.ConditionalWeakTable<DataGrid, object> DataGridReveals = new();
    /// <summary>
    /// Rows with an animation in flight; Play skips a row already present, so a row reached by both
    /// Reveal and LoadingRow animates once.
    /// </summary>
    static readonly HashSet<Control> PlayingRows = new();

    static RevealAnimation()
    {
        IsRevealedProperty.Changed.AddClassHandler<Control>(OnIsRevealedChanged);
    }

    public static bool GetIsRevealed(Control control) =>
        control.GetValue(IsRevealedProperty);

    public static void SetIsRevealed(Control control, bool value) =>
        control.SetValue(IsRevealedProperty, value);

    static void OnIsRevealedChanged(Control control, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.NewValue is not true)
        {
            return;
        }

        if (control is DataGrid dataGrid)
        {
            ArmDataGrid(dataGrid);
        }

        // Hide before the deferred reveal runs.
        control.Opacity = 0;

        // Loaded priority lets layout create rows and children first, so Reveal finds them.
        Dispatcher.UIThread.Post(() => Reveal(control), DispatcherPriority.Loaded);
    }

    static void Reveal(Control control)
    {
        int index = 0;
        // Sorting by Index makes the stagger follow display order rather than visual tree order;
        // an ItemsControl without a panel yet yields an empty collection, and any other control
        // animates itself as index 0.
        IEnumerable<Control> children = control is DataGrid dataGrid
            ? dataGrid.GetVisualDescendants()
                .OfType<DataGridRow>()
                .OrderBy(it => it.Index)
                .Cast<Control>()
            : control is ItemsControl itemsControl
                ? itemsControl.ItemsPanelRoot?.Children ?? new Avalonia.Controls.Controls()
                : control is Panel panel
                    ? panel.Children
                    : new[] { control };
        foreach (var child in children)
        {
            Play(child, index++);
        }

        // Leave the outer reveal host at layout opacity; row cards own visibility after staggering.
        control.ClearValue(Visual.OpacityProperty);
    }

    static void ArmDataGrid(DataGrid dataGrid)
    {
        // Subscribes only the first time a grid is armed; later arms just refresh the timestamp,
        // which restarts the LoadingRow window.
        if (!DataGridReveals.TryGetValue(dataGrid, out _))
        {
            dataGrid.LoadingRow += OnLoadingRow;
        }

        DataGridReveals.AddOrUpdate(dataGrid, DateTime.UtcNow);
    }

    static void OnLoadingRow(object? sender, DataGridRowEventArgs e)
    {
        // Example: a row loading 150 ms after arming animates, using its own index for the
        // stagger; one loading at 500 ms does not.
        if (sender is DataGrid dataGrid &&
            DataGridReveals.TryGetValue(dataGrid, out object? started) &&
            DateTime.UtcNow - (DateTime)started < LoadingRowWindow)
        {
            Play(e.Row, e.Row.Index);
        }
    }

    static async void Play(Control row, int index)
    {
        if (!PlayingRows.Add(row))
        {
            return;
        }

        // Hidden before the animation starts, and FillMode.Both holds the first frame through the
        // delay, so staggered rows do not flash visible; the fresh TranslateTransform is what the
        // Y setters animate.
        row.Opacity = 0;
        row.RenderTransform = new TranslateTransform();
        Animation animation = new()
        {
            Duration = Duration,
            Delay = StepDelay * Math.Min(index, STAGGERED_ROWS),
            Easing = new CubicEaseOut(),
            FillMode = FillMode.Both,
            Children =
            {
                new KeyFrame
                {
                    Cue = new Cue(0),
                    Setters =
                    {
                        new Setter(Visual.OpacityProperty, 0.0),
                        new Setter(TranslateTransform.YProperty, SLIDE_DISTANCE)
                    }
                },
                new KeyFrame
                {
                    Cue = new Cue(1),
                    Setters =
                    {
                        new Setter(Visual.OpacityProperty, 1.0),
                        new Setter(TranslateTransform.YProperty, 0.0)
                    }
                }
            }
        };
        try
        {
            await animation.RunAsync(row);
        }
        finally
        {
            // Runs even if the animation throws, so the row keeps no local opacity or transform
            // and can be played again.
            row.RenderTransform = null;
            row.ClearValue(Visual.OpacityProperty);
            PlayingRows.Remove(row);
        }
    }
}

/// <summary>
/// Scrollbar opacity follows scrolling instead of remaining permanently visible.
/// </summary>
public static class ScrollActivityTracker
{
    public const string SCROLLING_CLASS = "scrolling";
    static readonly TimeSpan __Linger = TimeSpan.FromSeconds(1);
    static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ScrollViewer, DispatcherTimer> __Timers = new();

    public static readonly AttachedProperty<bool> IsEnabledProperty =
        AvaloniaProperty.RegisterAttached<ScrollViewer, bool>(
            "IsEnabled",
            typeof(ScrollActivityTracker),
            false);

    static ScrollActivityTracker()
    {
        IsEnabledProperty.Changed.AddClassHandler<ScrollViewer>(OnIsEnabledChanged);
    }

    public static bool GetIsEnabled(ScrollViewer viewer) =>
        viewer.GetValue(IsEnabledProperty);

    public static void SetIsEnabled(ScrollViewer viewer, bool value) =>
        viewer.SetValue(IsEnabledProperty, value);

    static void OnIsEnabledChanged(ScrollViewer viewer, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.NewValue is true)
        {
            // Enabling also hooks detach so a viewer leaving the tree drops the class and its
            // pending timer.
            viewer.ScrollChanged += OnScrollChanged;
            viewer.DetachedFromVisualTree += OnDetached;
        }
        else
        {
            viewer.ScrollChanged -= OnScrollChanged;
            viewer.DetachedFromVisualTree -= OnDetached;
            Stop(viewer);
        }
    }

    static void OnScrollChanged(object? sender, ScrollChangedEventArgs e)
    {
        // Ignores events with no vertical movement, such as extent or viewport changes or purely
        // horizontal scrolling.
        if (sender is not ScrollViewer viewer || e.OffsetDelta.Y == 0)
        {
            return;
        }

        viewer.Classes.Set(SCROLLING_CLASS, true);
        // One timer per viewer, created on its first vertical scroll and held in a table keyed
        // weakly by the viewer.
        DispatcherTimer timer = __Timers.GetValue(viewer, CreateTimer);
        // Restart on every meaningful offset change; continuous scroll keeps one visible state.
        timer.Stop();
        timer.Start();
    }

    static void OnDetached(object? sender, VisualTreeAttachmentEventArgs e)
    {
        if (sender is ScrollViewer viewer)
        {
            Stop(viewer);
        }
    }

    static DispatcherTimer CreateTimer(ScrollViewer viewer)
    {
        // The tick handler reaches the viewer only through a weak reference, so the timer does not
        // keep it alive.
        WeakReference<ScrollViewer> weakViewer = new(viewer);
        DispatcherTimer timer = new(DispatcherPriority.Background)
        {
            Interval = __Linger
        };
        timer.Tick += (_, _) =>
        {
            // Stopping on the first tick makes the timer one-shot: the class clears one second
            // after the last vertical scroll.
            timer.Stop();
            if (weakViewer.TryGetTarget(out ScrollViewer? currentViewer))
            {
                currentViewer.Classes.Set(SCROLLING_CLASS, false);
            }
        };
        return timer;
    }

    static void Stop(ScrollViewer viewer)
    {
        if (__Timers.TryGetValue(viewer, out DispatcherTimer? timer))
        {
            timer.Stop();
        }

        // Clears the class even when no timer exists yet, so a detached or disabled viewer does
        // not stay marked as scrolling.
        viewer.Classes.Set(SCROLLING_CLASS, false);
    }

}
