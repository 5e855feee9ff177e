/*
 * A content control that watches the ScrollViewer named PART_ScrollViewer in its template and
 * exposes four read-only flags that tell whether more content lies above, below, left or right of
 * the viewport, for the template to bind to. OnApplyTemplate attaches to the viewer, and each
 * later change of its offset, extent or viewport recomputes the flags through UpdateScrollState.
 * EnableHorizontalScroll switches the viewer's horizontal scroll bar and, when off, forces both
 * horizontal flags to false.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.LogicalTree;

namespace SelmeZa.Installer.Controls;

public class FadeScrollViewer : ContentControl
{
    /// <summary>
    /// Backing fields for the direct properties below; they change only through SetAndRaise, so
    /// bindings are notified.
    /// </summary>
    private bool myCanScrollUp;
    private bool myCanScrollDown;
    private bool myCanScrollLeft;
    private bool myCanScrollRight;
    /// <summary>
    /// Slack in layout units at each edge, so a fractional offset left by rounding does not keep a
    /// flag on; see UpdateScrollState.
    /// </summary>
    private const double SCROLL_TOLERANCE = 0.5;
    
    /// <summary>
    /// Registered with a getter only, so these properties can be bound to but are set only by this
    /// control.
    /// </summary>
    public static readonly DirectProperty<FadeScrollViewer, bool> CanScrollUpProperty =
        AvaloniaProperty.RegisterDirect<FadeScrollViewer, bool>(
            nameof(CanScrollUp),
            static o => o.CanScrollUp);
        
    public static readonly DirectProperty<FadeScrollViewer, bool> CanScrollDownProperty =
        AvaloniaProperty.RegisterDirect<FadeScrollViewer, bool>(
            nameof(CanScrollDown),
            static o => o.CanScrollDown);
    
    public static readonly DirectProperty<FadeScrollViewer, bool> CanScrollLeftProperty =
        AvaloniaProperty.RegisterDirect<FadeScrollViewer, bool>(
            nameof(CanScrollLeft),
            static o => o.CanScrollLeft);
    
    public static readonly DirectProperty<FadeScrollViewer, bool> CanScrollRightProperty =
        AvaloniaProperty.RegisterDirect<FadeScrollViewer, bool>(
            nameof(CanScrollRight),
            static o => o.CanScrollRight);

    public static readonly StyledProperty<bool> EnableHorizontalScrollProperty =
        AvaloniaProperty.Register<FadeScrollViewer, bool>(
            nameof(EnableHorizontalScroll),
            defaultValue: false);

    public static readonly StyledProperty<double> FadeLengthProperty =
        AvaloniaProperty.Register<FadeScrollViewer, double>(
            nameof(FadeLength),
            defaultValue: 48.0);

    /// <summary>
    /// The watched template part; it is null until a template is applied, or when the template has
    /// no part with that name.
    /// </summary>
    private ScrollViewer myScrollViewer;

    public bool CanScrollUp
    {
        get => myCanScrollUp;
        private set => SetAndRaise(CanScrollUpProperty, ref myCanScrollUp, value);
    }

    public bool CanScrollDown
    {
        get => myCanScrollDown;
        private set => SetAndRaise(CanScrollDownProperty, ref myCanScrollDown, value);
    }

    public bool CanScrollLeft
    {
        get => myCanScrollLeft;
        private set => SetAndRaise(CanScrollLeftProperty, ref myCanScrollLeft, value);
    }

    public bool CanScrollRight
    {
        get => myCanScrollRight;
        private set => SetAndRaise(CanScrollRightProperty, ref myCanScrollRight, value);
    }

    public bool EnableHorizontalScroll
    {
        get => GetValue(EnableHorizontalScrollProperty);
        set => SetValue(EnableHorizontalScrollProperty, value);
    }

    public double FadeLength
    {
        get => GetValue(FadeLengthProperty);
        set => SetValue(FadeLengthProperty, value);
    }

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);

        // Detaching from the viewer of a previous template first keeps a re-applied template from
        // leaving a live handler on the old viewer.
        if (myScrollViewer != null)
        {
            myScrollViewer.PropertyChanged -= OnScrollViewerPropertyChanged;
        }

        myScrollViewer = e.NameScope.Find<ScrollViewer>("PART_ScrollViewer");

        if (myScrollViewer != null)
        {
            myScrollViewer.PropertyChanged += OnScrollViewerPropertyChanged;
            // The visibility is pushed here as well as on property change, because
            // EnableHorizontalScroll may have been set before the viewer existed.
            ApplyHorizontalScrollVisibility();
        }

        // Runs even without a viewer, in which case it returns at once and leaves the flags as
        // they were.
        UpdateScrollState();
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property == EnableHorizontalScrollProperty)
        {
            ApplyHorizontalScrollVisibility();
            UpdateScrollState();
        }
    }

    protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromLogicalTree(e);

        // Stops the viewer from calling back into a control that is no longer in the tree.
        if (myScrollViewer != null)
        {
            myScrollViewer.PropertyChanged -= OnScrollViewerPropertyChanged;
        }
    }

    private void ApplyHorizontalScrollVisibility()
    {
        if (myScrollViewer == null)
        {
            return;
        }

        // Disabled, unlike Hidden, stops horizontal scrolling altogether, so the content is sized
        // to the viewport width.
        myScrollViewer.HorizontalScrollBarVisibility = EnableHorizontalScroll
            ? ScrollBarVisibility.Auto
            : ScrollBarVisibility.Disabled;
    }

    private void OnScrollViewerPropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Only these three values feed UpdateScrollState; any other change on the viewer is
        // ignored.
        if (e.Property == ScrollViewer.OffsetProperty || e.Property == ScrollViewer.ExtentProperty ||
            e.Property == ScrollViewer.ViewportProperty)
        {
            UpdateScrollState();
        }
    }

    private void UpdateScrollState()
    {
        if (myScrollViewer == null)
        {
            return;
        }

        CanScrollUp = myScrollViewer.Offset.Y > SCROLL_TOLERANCE;
        // The largest offset is extent minus viewport. Example: an extent of 1000 and a viewport
        // of 400 give a maximum of 600, so CanScrollDown stays true while the offset is below
        // 599.5, and CanScrollUp turns true above 0.5. When the content fits, the right side is
        // zero or negative and the flag is false.
        CanScrollDown = myScrollViewer.Offset.Y <
                        myScrollViewer.Extent.Height - myScrollViewer.Viewport.Height - SCROLL_TOLERANCE;

        if (EnableHorizontalScroll)
        {
            CanScrollLeft = myScrollViewer.Offset.X > SCROLL_TOLERANCE;
            CanScrollRight = myScrollViewer.Offset.X <
                             myScrollViewer.Extent.Width - myScrollViewer.Viewport.Width - SCROLL_TOLERANCE;
        }
        else
        {
            // With horizontal scrolling off, both flags are cleared even if the content is wider
            // than the viewport.
            CanScrollLeft = false;
            CanScrollRight = false;
        }
    }
}
