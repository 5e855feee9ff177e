/*
 * Hosts every popup in one ContentControl inside a root panel, and Initialize must run before
 * anything is shown. A Show method places its popup there, pushing whatever was showing onto a
 * stack, and awaits the popup's own result task. It then closes the popup, which restores the
 * previous one or hides the panel once none is left. Body text comes from the string resources,
 * falling back to the request name when no resource matches.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using SelmeZa.Common;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities.UserInteraction;
using SelmeZa.UI.Controls.Modal;
using SelmeZa.UI.Controls.Modal.BasePopups;
using SelmeZa.UI.Controls.Modal.Popups;
using SelmeZa.UI.Controls.Modal.PopupsInnerContent;
using SelmeZa.UI.Helpers;

namespace SelmeZa.UI.Services;

public class DialogService(IRunningProcessesService runningProcessesService) : IDialogService
{
    /// <summary>
    /// Holds the popups hidden behind the current one, newest on top; the current popup is not on
    /// the stack.
    /// </summary>
    private readonly Stack<object> __PopupStack = new();
    private Panel? __RootPanel;
    private ContentControl? __PopupContentControl;

    public event EventHandler<DialogResult>? DialogClosed;

    public void Initialize(Panel rootPanel)
    {
        __RootPanel = rootPanel;
        // Null when the panel has no ContentControl named PopupContent, which leaves the service
        // unusable.
        __PopupContentControl = rootPanel.FindControl<ContentControl>("PopupContent");
    }

    public bool IsDialogVisible() => __RootPanel?.IsVisible == true;

    public Task<DialogModel> ShowDialog(ActionPopup popup)
    {
        // Unlike the ModalPopup overloads, nothing here calls CloseDialog when the action popup's
        // task ends.
        SetPopupContent(popup);
        return popup.ShowActionPopup();
    }

    public Task<DialogResult> ShowDialog(ModalPopup popup)
        => ShowAndClose(popup);

    public Task<DialogResult> ShowDialog(UserRequestModel request)
        => ShowAndClose(new YesBoxModalPopup(Str.Get("Information"), GetRequestText(request.UserRequest.ToString()),
                                             Str.Get("OK"), Str.Get("Cancel"), null, null));

    public async Task<DialogModel> ShowActionDialog<T>(UserRequestModel<T> request)
    {
        // The option requests show the job's option template around the view model, which is
        // handed back as the answer's data.
        if (request.UserActionRequest is UserActionRequest.ShowImageOptions or UserActionRequest.ShowEraseOptions)
        {
            // The view model becomes the popup's content, shown through a template chosen by
            // process type.
            var options = await ShowAndClose(new ModalPopup(Str.Get("Options"), null, Str.Get("OK"), Str.Get("Cancel"), request.ViewModel,
                                                            new ProcessOptionTemplateMap().GetTemplate(request.ProcessType)));
            return new DialogModel { Result = options, Data = request.ViewModel };
        }

        var result = await ShowAndClose(new ModalPopup(Str.Get("Information"), GetRequestText(request.UserActionRequest.ToString()),
                                                       Str.Get("OK"), Str.Get("Cancel"), request.ViewModel, null));
        // Ok becomes Proceed for the caller; Cancel and any other result pass through unchanged.
        return new DialogModel { Result = result == DialogResult.Ok ? DialogResult.Proceed : result, Data = request.RequestData };
    }

    public Task<DialogResult> ShowError(string message)
        => ShowAndClose(new ModalPopup(Str.Get("Error"), message, Str.Get("OK"), null, null, null));

    public Task<DialogResult> ShowInformation(string title, string text, TextAlignment alignment)
        => ShowAndClose(new ModalPopup(title, text, Str.Get("OK"), null, new YesBoxPopupContent { DescriptionAlignment = alignment }, "YesBoxPopupTemplate"));

    public Task<DialogResult> ShowConfirmation(string title, string text, string? primaryActionName, string? secondaryActionName)
        => ShowAndClose(new YesBoxModalPopup(title, text, primaryActionName, secondaryActionName, null, null));

    /// <summary>
    /// Asks for one line of text; a secure input hides what is typed. Null when cancelled.
    /// </summary>
    public async Task<string?> ShowInput(string prompt, bool secure)
    {
        var input = new TextBox { Name = "InputBox", PasswordChar = secure ? '*' : default };
        var popup = new ModalPopup(null, prompt, Str.Get("OK"), Str.Get("Cancel"), input, null) { Name = "InputPopup" };
        // Any result other than Ok, Cancel included, gives null. An accepted empty box gives an
        // empty string, never null.
        return await ShowAndClose(popup) == DialogResult.Ok ? input.Text ?? "" : null;
    }

    /// <summary>
    /// Waits for the background task; a popup appears only when it runs longer than its threshold,
    /// and cancelling the popup cancels the task. Ok means the task finished.
    /// </summary>
    public async Task<DialogResult> ShowLoading<T>(LoadingParameter<T> parameter)
    {
        // First race: with a 500 ms threshold, a task done in 200 ms returns Ok and no popup
        // appears. A faulted task also wins, because WhenAny does not throw.
        if (await Task.WhenAny(parameter.BackgroundTask, Task.Delay(parameter.ThresholdMs)) == parameter.BackgroundTask)
            return DialogResult.Ok;

        var popup = new ModalPopup(null, null, null, Str.Get("Cancel"),
                                   new IndeterminateLoadingPopupContent { Description = Str.Get(parameter.DescriptionKey) }, "IndeterminateLoadingPopupTemplate");
        SetPopupContent(popup);
        // Second race: the task finishing first means Ok. The popup's task completing first, for
        // example on Cancel, means the user gave up.
        var finished = await Task.WhenAny(parameter.BackgroundTask, popup.ShowModalPopup()) == parameter.BackgroundTask;
        CloseDialog();
        if (finished)
            return DialogResult.Ok;

        parameter.CancellationTokenSource.Cancel();
        return DialogResult.Cancel;
    }

    public Task<DialogResult> CloseWithRunningTasks(bool hasUnpausableTasks)
        => ShowAndClose(new CloseApplicationPopup(Str.Get("CloseApp"),
                                                  Str.Get(hasUnpausableTasks ? "CloseWhileRunProcesses_StoppingUnpausable" : "CloseWhileRunProcesses"),
                                                  Str.Get("CloseApp"), Str.Get("Cancel"),
                                                  Str.Get("CloseApp_Closing"), Str.Get("CloseApp_CantCancel"),
                                                  runningProcessesService.HaltTasksGracefully));

    public void CloseDialog()
    {
        // Invoke runs synchronously on the UI thread, so the panel state is settled when
        // CloseDialog returns, whichever thread called it.
        Dispatcher.UIThread.Invoke(() =>
        {
            if (__RootPanel == null || __PopupContentControl == null)
                return;

            // Popping brings back the popup that was hidden behind the one closing. An empty stack
            // leaves no content and so hides the panel.
            __PopupContentControl.Content = __PopupStack.Count > 0 ? __PopupStack.Pop() : null;
            __RootPanel.IsVisible = __PopupContentControl.Content != null;
            // Raised on every close, including closes that reveal an earlier popup, and always
            // with None rather than the popup's result.
            DialogClosed?.Invoke(this, DialogResult.None);
        });
    }

    private async Task<DialogResult> ShowAndClose(ModalPopup popup)
    {
        SetPopupContent(popup);
        try
        {
            return await popup.ShowModalPopup();
        }
        finally
        {
            // In finally, so a popup whose task throws or is cancelled is still removed and the
            // one below it restored.
            CloseDialog();
        }
    }

    private void SetPopupContent(object popup)
    {
        if (__RootPanel == null || __PopupContentControl == null)
            throw new InvalidOperationException("DialogService is not initialized");

        // Pushed only when something is showing, so the stack never holds null.
        if (__PopupContentControl.Content != null)
            __PopupStack.Push(__PopupContentControl.Content);

        __PopupContentControl.Content = popup;
        __RootPanel.IsVisible = true;
    }

    private static string GetRequestText(string key)
        => StringConstants.ResourceManager.GetString(key) ?? key;
}
