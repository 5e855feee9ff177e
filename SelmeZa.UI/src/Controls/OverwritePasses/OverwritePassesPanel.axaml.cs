using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Transformation;
using Avalonia.Threading;
using Avalonia.VisualTree;
namespace SelmeZa.UI.Controls.OverwritePasses;
/// <summary>
/// Editor for the overwrite passes of an erase method. It holds a method picker and either a single
/// pattern field or a reorderable list of passes. The verify-after-erase toggle sits below the list.
/// </summary>
public partial class OverwritePassesPanel : UserControl
{
    private const string DRAGGING_CLASS = "dragging";

    private OverwritePassesViewModel? __SubscribedViewModel;
    private Control? __DraggedRow;
    private int __DragFromIndex = -1;
    private int __DragToIndex = -1;
    private double __DraggedRowHeight;
    private Rect[] __RowBounds = System.Array.Empty<Rect>();
    private double[] __RowCenters = System.Array.Empty<double>();
    private double __DragOriginY;
    private double __DragOffset;

    /// <summary>
    /// Whether the panel's content is enabled. It is also shown as the <c>:selected</c> and
    /// <c>:unselected</c> pseudo-classes. Defaults to <c>true</c>.
    /// </summary>
    public static readonly StyledProperty<bool> IsSelectedProperty =
        AvaloniaProperty.Register<OverwritePassesPanel, bool>(nameof(IsSelected), defaultValue: true, defaultBindingMode: BindingMode.TwoWay);

    public bool IsSelected
    {
        get => GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    private OverwritePassesViewModel? ViewModel => DataContext as OverwritePassesViewModel;

    public OverwritePassesPanel()
    {
        InitializeComponent();
        UpdatePseudoClasses();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        // Unsubscribing from the previous view model keeps an old view model from raising reveals
        // on this panel after DataContext changes.
        if (__SubscribedViewModel is not null)
        {
            __SubscribedViewModel.ErrorRevealRequested -= OnErrorRevealRequested;
        }

        __SubscribedViewModel = ViewModel;

        if (__SubscribedViewModel is not null)
        {
            __SubscribedViewModel.ErrorRevealRequested += OnErrorRevealRequested;
        }
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property == IsSelectedProperty)
        {
            UpdatePseudoClasses();
        }
    }

    private void UpdatePseudoClasses()
    {
        PseudoClasses.Set(":unselected", !IsSelected);
        PseudoClasses.Set(":selected", IsSelected);
    }

    /// <summary>
    /// Position and extent of every materialized row, measured before any transform.
    /// </summary>
    private Rect[] RowBounds()
    {
        Rect[] bounds = new Rect[PassList.ItemCount];
        for (int index = 0; index < bounds.Length; index++)
        {
            // A row with no container gets an empty Rect. A drag over it will then see a centre of
            // 0.
            bounds[index] = PassList.ContainerFromIndex(index)?.Bounds ?? default;
        }
        return bounds;
    }

    /// <summary>
    /// Where every row's top edge sits after the floating row is reinserted at the destination.
    /// For a row moving down, the rows it passes are lifted by its height; for a row moving up,
    /// they are pushed down by it. Rows outside the dragged range keep their slot.
    /// </summary>
    private void ShiftRowsAroundGap()
    {
        for (int index = 0; index < PassList.ItemCount; index++)
        {
            if (index == __DragFromIndex)
            {
                continue;
            }

            if (PassList.ContainerFromIndex(index) is { } row)
            {
                row.RenderTransform = TranslateY(GapOffsetFor(index));
            }
        }
    }

    private double GapOffsetFor(int index)
    {
        // Moving down, the rows after the source up to the destination move up by the dragged
        // height. Example: from 1 to 3 with height 40, rows 2 and 3 get -40.
        if (__DragToIndex > __DragFromIndex && index > __DragFromIndex && index <= __DragToIndex)
        {
            return -__DraggedRowHeight;
        }

        // Moving up, the rows from the destination up to just before the source move down by the
        // dragged height.
        if (__DragToIndex < __DragFromIndex && index >= __DragToIndex && index < __DragFromIndex)
        {
            return __DraggedRowHeight;
        }

        return 0;
    }

    private static ITransform TranslateY(double offset)
    {
        // The invariant culture keeps the decimal point as a dot. A comma-decimal culture would
        // produce text that does not parse.
        return TransformOperations.Parse(FormattableString.Invariant($"translateY({offset}px)"));
    }

    private IEnumerable<Control> Rows()
    {
        for (int index = 0; index < PassList.ItemCount; index++)
        {
            if (PassList.ContainerFromIndex(index) is { } row)
            {
                yield return row;
            }
        }
    }

    /// <summary>
    /// One pass as a unit: the grip starts a drag, the model is updated once on release, the rows
    /// around the gap ease into place, and the floating row lands on its final slot.
    /// </summary>
    private void OnPassDragHandlePressed(object? sender, PointerPressedEventArgs e)
    {
        OverwritePassesViewModel? viewModel = ViewModel;
        if (viewModel is null || !viewModel.CanEditPasses)
        {
            return;
        }

        if (sender is not Control { DataContext: ErasePassViewModel pass })
        {
            return;
        }

        __DragFromIndex = viewModel.Passes.IndexOf(pass);
        __DraggedRow = PassList.ContainerFromIndex(__DragFromIndex);
        // A pass without a materialized container cannot be dragged. Resetting the index keeps the
        // state idle.
        if (__DraggedRow is null)
        {
            __DragFromIndex = -1;
            return;
        }
        __DragToIndex = __DragFromIndex;
        __DraggedRowHeight = __DraggedRow.Bounds.Height;
        __RowBounds = RowBounds();
        // Centres are captured once at press, so the hit test during the drag uses the layout as
        // it was before any row shifted.
        __RowCenters = Array.ConvertAll(__RowBounds, static bounds => bounds.Center.Y);
        __DragOriginY = e.GetPosition(PassList).Y;
        __DragOffset = 0;
        // Removing transitions on the floating row makes it follow the pointer with no easing lag.
        __DraggedRow.Transitions = null;
        __DraggedRow.ZIndex = 1;
        __DraggedRow.Classes.Add(DRAGGING_CLASS);

        // Capture keeps move and release events on the grip even once the pointer leaves it.
        // Release also clears the capture.
        e.Pointer.Capture(sender as IInputElement);
        e.Handled = true;
    }

    private void OnPassDragHandleMoved(object? sender, PointerEventArgs e)
    {
        if (__DraggedRow is null)
        {
            return;
        }

        __DragOffset = e.GetPosition(PassList).Y - __DragOriginY;
        __DraggedRow.RenderTransform = TranslateY(__DragOffset);

        // The target is found from the dragged row's centre before the drag plus the pointer
        // offset. Both are in pre-drag coordinates, so the shifts of other rows do not feed back
        // into the target.
        int target = PassDropTarget.IndexOf(__RowCenters, __DragFromIndex, __RowCenters[__DragFromIndex] + __DragOffset);
        if (target == __DragToIndex)
        {
            return;
        }

        __DragToIndex = target;
        ShiftRowsAroundGap();
    }

    private void OnPassDragHandleReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (__DraggedRow is null)
        {
            return;
        }

        e.Pointer.Capture(null);
        e.Handled = true;

        // The floating row's distance from its final slot, taken before the model moves.
        double remaining = __RowBounds[__DragFromIndex].Top + __DragOffset - DropSlotTop();
        __DraggedRow.ZIndex = 0;
        __DraggedRow.Classes.Remove(DRAGGING_CLASS);
        __DraggedRow = null;

        // Every row drops its transform and transitions so the move itself lands without animation.
        foreach (Control row in Rows())
        {
            row.Transitions = null;
            row.RenderTransform = null;
        }

        // MovePass gets the original and final indices once, on release. When both are equal the
        // move is given as a no-op index pair.
        ViewModel?.MovePass(__DragFromIndex, __DragToIndex);

        if (PassList.ContainerFromIndex(__DragToIndex) is { } dropped)
        {
            dropped.Transitions = null;
            // The dropped row starts 'remaining' pixels off its new slot, which keeps it where it
            // was floating and stops it jumping on release.
            dropped.RenderTransform = TranslateY(remaining);
        }

        // A frame later the rows glide to their slots; the move itself never animates.
        Dispatcher.UIThread.Post(SettleRows, DispatcherPriority.Background);

        __DragFromIndex = -1;
        __DragToIndex = -1;
    }

    private void SettleRows()
    {
        foreach (Control row in Rows())
        {
            // Clearing the local null drops back to the style's transitions, so the TranslateY(0)
            // set next animates from the floating offset and from each row's gap offset.
            row.ClearValue(Animatable.TransitionsProperty);
            row.RenderTransform = TranslateY(0);
        }
    }

    /// <summary>
    /// The top edge the dragged row takes once it is inserted at its destination. When moving down
    /// its bottom lines up with the destination row's bottom. When moving up its top lines up with
    /// the destination row's top.
    /// </summary>
    private double DropSlotTop()
    {
        // Moving down aligns the bottoms because the rows above the slot have moved up. Moving up,
        // or not moving, keeps the destination top.
        return __DragToIndex > __DragFromIndex
            ? __RowBounds[__DragToIndex].Bottom - __DraggedRowHeight
            : __RowBounds[__DragToIndex].Top;
    }

    #region Pattern edit mode

    /// <summary>
    /// Typing in a focused pattern field marks its pass as being edited. Enter or leaving the field
    /// ends the edit.
    /// </summary>
    private void OnHexTextChanged(object? sender, TextChangedEventArgs e)
    {
        // Only a focused field marks an edit, so text changed by a binding or a method switch does
        // not set IsEditing.
        if (sender is TextBox textBox && textBox.IsFocused
            && textBox.DataContext is ErasePassViewModel pass)
        {
            pass.IsEditing = true;
        }
    }

    private void OnHexKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter && sender is TextBox { DataContext: ErasePassViewModel pass })
        {
            pass.IsEditing = false;
        }
    }

    private void OnHexLostFocus(object? sender, RoutedEventArgs e)
    {
        if (sender is TextBox { DataContext: ErasePassViewModel pass })
        {
            pass.IsEditing = false;
        }
    }

    #endregion
    #region Error reveal

    /// <summary>
    /// The pass may be the single pass or one in the list. The reveal is posted so that it runs
    /// after layout has settled.
    /// </summary>
    /// <summary>
    /// After the command has added a row, the new row is brought into view and focused.
    /// </summary>
    private void OnAddPassClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is OverwritePassesViewModel { Passes.Count: > 0 } viewModel)
        {
            Dispatcher.UIThread.Post(() => Reveal(viewModel.Passes[^1]), DispatcherPriority.Background);
        }
    }

    private void OnErrorRevealRequested(object? sender, ErasePassViewModel pass)
    {
        // Background priority runs the reveal after pending layout, so a field that was just shown
        // or materialized can be found and scrolled to.
        Dispatcher.UIThread.Post(() => Reveal(pass), DispatcherPriority.Background);
    }

    private void Reveal(ErasePassViewModel pass)
    {
        TextBox? field = PatternFieldOf(pass);
        if (field is null)
        {
            return;
        }

        field.BringIntoView();
        field.Focus();
        // The caret goes to the end of the text so typing continues the existing pattern. A null
        // text puts it at 0.
        field.CaretIndex = field.Text?.Length ?? 0;
    }

    private TextBox? PatternFieldOf(ErasePassViewModel pass)
    {
        // The single pass is checked by reference first because it is not in Passes.
        if (ReferenceEquals(pass, ViewModel?.SinglePass))
        {
            return SinglePatternTextBox;
        }

        int index = ViewModel?.Passes.IndexOf(pass) ?? -1;
        if (index < 0)
        {
            return null;
        }

        Control? row = PassList.ContainerFromIndex(index);
        return row?.FindDescendantOfType<TextBox>();
    }

    #endregion
}
