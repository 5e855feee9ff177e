/*
 * User-control base that moves keyboard focus among a control, an action button and an options
 * button on Tab, Shift+Tab and arrow keys. It remembers the last control it focused so
 * SetFirstFocus can return there.
 */
#region

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using SelmeZa.UI.Helpers;

#endregion

namespace SelmeZa.UI.Views.Base;

public class ViewBase : UserControl
{
    protected Control? __LastFocusedControl;

    public virtual void SetFirstFocus()
    {
        __LastFocusedControl?.Focus();
    }

    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);
        // Cleared on detach so a later SetFirstFocus does not focus a control that has left the
        // tree.
        __LastFocusedControl = null;
    }

    public virtual void Dispose()
    {
    }

    private void HandleFocus(KeyEventArgs e, Control control)
    {
        // Marks the key handled so the default navigation does not move focus a second time.
        e.Handled = true;
        __LastFocusedControl = control;
        control.Focus();
    }

    protected void MoveFocusIfNeeded(KeyEventArgs e, Button actionButton, Button optionsButton,
        Control controlPreviousToActionButton)
    {
        if (DesktopAppHelper.IsTabOrRight(e))
        {
            if (controlPreviousToActionButton.IsKeyboardFocusWithin)
            {
                HandleFocus(e, actionButton);
            }
            else if (actionButton.IsKeyboardFocusWithin)
            {
                HandleFocus(e, optionsButton);
            }
        }
        else if (DesktopAppHelper.IsShiftTabOrLeft(e))
        {
            if (optionsButton.IsKeyboardFocusWithin)
            {
                HandleFocus(e, actionButton);
            }
            else if (actionButton.IsKeyboardFocusWithin)
            {
                // Going back from the action button returns to the last focused control. If none
                // is stored, the key is still consumed and focus stays where it is.
                e.Handled = true;
                SetFirstFocus();
            }
        }
    }
}
