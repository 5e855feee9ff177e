/*
 * Moves keyboard focus to the attached control as soon as it enters the visual tree. If SelectsAll
 * is set and the control is a TextBox, it also selects all of its text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.Xaml.Interactivity;

namespace SelmeZa.UI.Behaviors;

public class FocusOnControlBehavior : Behavior<Control>
{
    public bool SelectsAll { get; set; }

    protected override void OnAttached()
    {
        base.OnAttached();
        if (AssociatedObject is not null)
        {
            AssociatedObject.AttachedToVisualTree += AssociatedObjectOnAttachedToVisualTree;
        }
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        if (AssociatedObject is not null)
        {
            AssociatedObject.AttachedToVisualTree -= AssociatedObjectOnAttachedToVisualTree;
        }
    }

    private void AssociatedObjectOnAttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
        // Posted at Input priority, so focus is requested after the attach has finished rather
        // than while the tree is still being connected.
        Dispatcher.UIThread.Post(() =>
        {
            if (AssociatedObject is not null && !AssociatedObject.IsFocused)
            {
                AssociatedObject.Focus();
            }

            if (!SelectsAll)
                return;

            // SelectsAll has no effect on controls that are not a TextBox.
            if (AssociatedObject is TextBox textBox)
            {
                textBox.SelectAll();
            }
        }, DispatcherPriority.Input);
    }
}
