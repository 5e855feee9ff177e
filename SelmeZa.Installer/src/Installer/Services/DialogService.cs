/*
 * Shows modal popups inside a panel of the main window and keeps earlier popups on a stack, so a
 * popup opened over another brings the earlier one back when it closes. Initialize must supply the
 * root panel before any dialog is shown. ShowDialog swaps the content in and returns the popup's
 * own task. CloseDialog runs on the UI thread, restores or clears the content and raises
 * DialogClosed.
 */
using Avalonia.Controls;
using SelmeZa.Installer.Controls.Popups;
using SelmeZa.Installer.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Threading;

namespace SelmeZa.Installer.Services;

public class DialogService : BaseService
{
    private readonly Stack<object> __PopupStack = new Stack<object>();

    private Panel __RootPanel;

    private ContentControl __PopupContentControl;

    public event EventHandler<DialogResult> DialogClosed;

    public void Initialize(Panel rootPanel)
    {
        __RootPanel = rootPanel;
    }

    private void SetPopupContent(object modalPopup)
    {
        __RootPanel.IsVisible = true;

        __PopupContentControl = __RootPanel.FindControl<ContentControl>("PopupContent");

        if (__PopupContentControl == null)
        {
            return;
        }

        // The popup already on screen is saved so CloseDialog can restore it; when nothing is
        // shown, the stack is left unchanged.
        if (__PopupContentControl.Content != null)
        {
            __PopupStack.Push(__PopupContentControl.Content);
        }

        __PopupContentControl.Content = modalPopup;
    }

    protected virtual void OnDialogClosed(DialogResult e)
    {
        DialogClosed?.Invoke(this, e);
    }

    public Task<DialogModel> ShowDialog(ActionPopup modalPopup)
    {
        SetPopupContent(modalPopup);
        return modalPopup.ShowModalPopup();
    }

    public void CloseDialog()
    {
        Dispatcher.UIThread.Invoke(() =>
        {
            if (__PopupContentControl == null)
            {
                __RootPanel.IsVisible = false;
                Log("Popup content is null.");
                OnDialogClosed(DialogResult.None);
                return;
            }

            // Example: showing popup A and then B leaves A on the stack. The first close shows A
            // again and keeps the panel visible. The second close leaves the content null and
            // hides the panel.
            __PopupContentControl.Content = __PopupStack.Count > 0 ? __PopupStack.Pop() : null;
            __RootPanel.IsVisible = __PopupContentControl.Content != null;
            OnDialogClosed(DialogResult.Yes);
        });
    }
}
