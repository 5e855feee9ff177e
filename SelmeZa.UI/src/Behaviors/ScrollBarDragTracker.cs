/*
 * An attached property that, when true on a ScrollViewer, adds the draggingScrollBar style class
 * while the left button is held after a press on that viewer's own scroll bar. The class is
 * removed on release, on a move seen without the left button, or when the property is set false,
 * which also removes the three pointer handlers. All state lives in each viewer's Classes, so the
 * static handlers serve every viewer.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

namespace SelmeZa.UI.Behaviors;

public static class ScrollBarDragTracker
{
    public const string DRAGGING_CLASS = "draggingScrollBar";

    public static readonly AttachedProperty<bool> IsEnabledProperty =
        AvaloniaProperty.RegisterAttached<ScrollViewer, bool>(
            "IsEnabled",
            typeof(ScrollBarDragTracker),
            defaultValue: false);

    static ScrollBarDragTracker()
    {
        IsEnabledProperty.Changed.AddClassHandler<ScrollViewer>(OnIsEnabledChanged);
    }

    public static bool GetIsEnabled(ScrollViewer viewer) =>
        viewer.GetValue(IsEnabledProperty);

    public static void SetIsEnabled(ScrollViewer viewer, bool value) =>
        viewer.SetValue(IsEnabledProperty, value);

    // Pointer-handler-ları ScrollViewer-ə subscribe/unsubscribe et
    private static void OnIsEnabledChanged(ScrollViewer viewer, AvaloniaPropertyChangedEventArgs e)
    {
        // A new value that is not a bool counts as false.
        var enabled = e.NewValue is bool b && b;

        if (enabled)
        {
            // Using the tunnel phase with handledEventsToo lets the viewer see the press even when
            // the scroll bar underneath marks it handled.
            viewer.AddHandler(
                InputElement.PointerPressedEvent,
                OnPointerPressed,
                RoutingStrategies.Tunnel,
                handledEventsToo: true);

            // Release and move also accept handled events, so the class is cleared even if a child
            // consumes them.
            viewer.AddHandler(
                InputElement.PointerReleasedEvent,
                OnPointerReleased,
                RoutingStrategies.Bubble,
                handledEventsToo: true);

            viewer.AddHandler(
                InputElement.PointerMovedEvent,
                OnPointerMoved,
                RoutingStrategies.Bubble,
                handledEventsToo: true);
        }
        else
        {
            viewer.RemoveHandler(InputElement.PointerPressedEvent,  OnPointerPressed);
            viewer.RemoveHandler(InputElement.PointerReleasedEvent, OnPointerReleased);
            viewer.RemoveHandler(InputElement.PointerMovedEvent,    OnPointerMoved);
            viewer.Classes.Remove(DRAGGING_CLASS);
        }
    }

    // ── Pointer Pressed: ScrollBar üzərindən basılıb? ────────────────────────
    private static void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not ScrollViewer viewer) return;

        // Presses on the content, or on a nested viewer's scroll bar, leave the class unset.
        if (IsOwnScrollBar(viewer, e.Source))
            viewer.Classes.Add(DRAGGING_CLASS);
    }

    // ── Pointer Released: kursor her hansı yerdə olsa class silinir ──────────
    private static void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (sender is not ScrollViewer viewer) return;
        viewer.Classes.Remove(DRAGGING_CLASS);
    }

    // ── Pointer Move: drag davamlı olanda ScrollViewer-də Moved görünür ───────
    private static void OnPointerMoved(object? sender, PointerEventArgs e)
    {
        if (sender is not ScrollViewer viewer) return;
        if (!viewer.Classes.Contains(DRAGGING_CLASS)) return;

        // Sol düymə artıq basılı deyilsə class silinsin
        var point = e.GetCurrentPoint(viewer);
        // Covers a release that never reached the viewer: the next move seen without the left
        // button removes the class.
        if (!point.Properties.IsLeftButtonPressed)
            viewer.Classes.Remove(DRAGGING_CLASS);
    }

    // ── Basılan ScrollBar bu ScrollViewer-ə aiddir? ──────────────────────────
    private static bool IsOwnScrollBar(ScrollViewer viewer, object? source)
    {
        // The source itself may be the ScrollBar. The check then requires that bar's nearest
        // ScrollViewer ancestor to be this viewer, so a scroll bar belonging to an inner viewer
        // fails.
        var thumb = (source as Visual)?.FindAncestorOfType<ScrollBar>(includeSelf: true);
        return thumb is not null
            && thumb.FindAncestorOfType<ScrollViewer>() == viewer;
    }
}
