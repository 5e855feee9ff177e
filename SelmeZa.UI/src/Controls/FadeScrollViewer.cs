/*
 * Exposes four read-only flags telling whether a wrapped ScrollViewer has more content above,
 * below, left or right of its current view, for styles or bindings to react to. AttachScrollViewer
 * subscribes to the viewer's property changes, and any change to offset, extent or viewport
 * recomputes the flags in UpdateScrollState. EnableHorizontalScroll switches the viewer's
 * horizontal scrollbar between Auto and Disabled, but only when _OwnsScrollViewer is set. When it
 * is off, the left and right flags are held false.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using System.Diagnostics.CodeAnalysis;

namespace SelmeZa.UI.Controls
{
    public class FadeScrollViewer : ContentControl
    {
        /// <summary>
        /// An offset within half a unit of an edge counts as being at that edge, so fractional
        /// offsets near an edge do not leave a flag set.
        /// </summary>
        private const double SCROLL_TOLERANCE = 0.5;

        private ScrollViewer? _ScrollViewer;
        private bool _OwnsScrollViewer;

        /// <summary>
        /// Each flag is backed by a field with a private setter, so only UpdateScrollState changes
        /// it. SetAndRaise raises a change notification only when the value actually differs.
        /// </summary>
        public static readonly DirectProperty<FadeScrollViewer, bool> CanScrollUpProperty =
            AvaloniaProperty.RegisterDirect<FadeScrollViewer, bool>(nameof(CanScrollUp), o => o.CanScrollUp);

        public static readonly DirectProperty<FadeScrollViewer, bool> CanScrollDownProperty =
            AvaloniaProperty.RegisterDirect<FadeScrollViewer, bool>(nameof(CanScrollDown), o => o.CanScrollDown);

        public static readonly DirectProperty<FadeScrollViewer, bool> CanScrollLeftProperty =
            AvaloniaProperty.RegisterDirect<FadeScrollViewer, bool>(nameof(CanScrollLeft), o => o.CanScrollLeft);

        public static readonly DirectProperty<FadeScrollViewer, bool> CanScrollRightProperty =
            AvaloniaProperty.RegisterDirect<FadeScrollViewer, bool>(nameof(CanScrollRight), o => o.CanScrollRight);

        public static readonly StyledProperty<bool> EnableHorizontalScrollProperty =
            AvaloniaProperty.Register<FadeScrollViewer, bool>(nameof(EnableHorizontalScroll), false);

        private bool _canScrollUp;
        public bool CanScrollUp
        {
            get => _canScrollUp;
            private set => SetAndRaise(CanScrollUpProperty, ref _canScrollUp, value);
        }

        private bool _canScrollDown;
        public bool CanScrollDown
        {
            get => _canScrollDown;
            private set => SetAndRaise(CanScrollDownProperty, ref _canScrollDown, value);
        }

        private bool _canScrollLeft;
        public bool CanScrollLeft
        {
            get => _canScrollLeft;
            private set => SetAndRaise(CanScrollLeftProperty, ref _canScrollLeft, value);
        }

        private bool _canScrollRight;
        public bool CanScrollRight
        {
            get => _canScrollRight;
            private set => SetAndRaise(CanScrollRightProperty, ref _canScrollRight, value);
        }

        public bool EnableHorizontalScroll
        {
            get => GetValue(EnableHorizontalScrollProperty);
            set => SetValue(EnableHorizontalScrollProperty, value);
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if (change.Property == EnableHorizontalScrollProperty)
            {
                // Visibility is applied before the flags are recomputed, so turning horizontal
                // scrolling off clears the left and right flags at once.
                ApplyHorizontalScrollVisibility();
                UpdateScrollState();
            }
        }

        private void AttachScrollViewer(ScrollViewer scrollViewer)
        {
            // Unsubscribing first stops a previously attached viewer from still driving the flags,
            // and stops handlers from stacking when the same viewer is attached twice.
            if(_ScrollViewer != null)
            {
                _ScrollViewer.PropertyChanged -= OnScrollViewerPropertyChanged;
            }
            _ScrollViewer = scrollViewer;
            // Passing null detaches the current viewer and leaves the flags at their last values.
            if(_ScrollViewer == null)
            {
                return;
            }
            _ScrollViewer.PropertyChanged += OnScrollViewerPropertyChanged;
            // The flags are not recomputed here; they update on the viewer's next offset, extent
            // or viewport change.
            ApplyHorizontalScrollVisibility();
        }

        private void ApplyHorizontalScrollVisibility()
        {
            // A viewer this control does not own keeps its own horizontal scrollbar setting.
            if (_ScrollViewer == null || !_OwnsScrollViewer)
            {
                return;
            }
            _ScrollViewer.HorizontalScrollBarVisibility =
                EnableHorizontalScroll
                    ? ScrollBarVisibility.Auto
                    : ScrollBarVisibility.Disabled;
        }

        private void OnScrollViewerPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
            // These three values are the only inputs to UpdateScrollState, so other property
            // changes are ignored.
            if (e.Property == ScrollViewer.OffsetProperty ||
                e.Property == ScrollViewer.ExtentProperty ||
                e.Property == ScrollViewer.ViewportProperty)
            {
                UpdateScrollState();
            }
        }

        private void UpdateScrollState()
        {
            if (_ScrollViewer == null)
            {
                return;
            }

            CanScrollUp = _ScrollViewer.Offset.Y > SCROLL_TOLERANCE;
            // Example: with extent 1000 and viewport 400 the largest offset is 600, so
            // CanScrollDown is true below 599.5 and false at 599.7. If the content fits in the
            // viewport, the limit is negative and the flag stays false.
            CanScrollDown = _ScrollViewer.Offset.Y < _ScrollViewer.Extent.Height - _ScrollViewer.Viewport.Height - SCROLL_TOLERANCE;

            if (EnableHorizontalScroll)
            {
                CanScrollLeft = _ScrollViewer.Offset.X > SCROLL_TOLERANCE;
                CanScrollRight = _ScrollViewer.Offset.X < _ScrollViewer.Extent.Width - _ScrollViewer.Viewport.Width - SCROLL_TOLERANCE;
            }
            else
            {
                // The flags are forced false whatever the viewer's horizontal offset is.
                CanScrollLeft = false;
                CanScrollRight = false;
            }
        }
    }
}
