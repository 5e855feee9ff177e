/*
 * Root view model of the main window, which drives feedback, application updates and the `IClient`
 * callbacks through modal dialogs. Feedback goes one of two ways. Under WinPE the user picks an
 * archive for logs. Otherwise a feedback popup appears, followed by a 5-minute cooldown after each
 * successful send. The update flag is refreshed at startup and whenever the updater raises
 * `NewVersionAvailable`. Each `IClient` method blocks its caller until the user answers. From a
 * worker thread the call is marshalled to the Avalonia dispatcher. On the UI thread a nested
 * dispatcher loop runs in `WaitOnUIThread` instead. Every feedback popup reuses the same two
 * injected feedback view models, so their state carries over between openings.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using SelmeZa.Common;
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities.UserInteraction;
using SelmeZa.UI.Controls.Modal;
using SelmeZa.UI.Controls.Modal.BasePopups;
using SelmeZa.UI.Controls.Modal.ViewModels;
using SelmeZa.UI.Navigation;
using SelmeZa.UI.Services;
using SelmeZa.UI.Views.BaseViewModels;

namespace SelmeZa.UI.Views;

/// <summary>
/// Корневая вьюмодель главного окна
/// </summary>
public partial class MainWindowsViewModel : ViewModelBase, IClient
{
    /// <summary>
    /// A single instance backs every feedback popup; `SendFeedback`, `Close` and `OnInitialized`
    /// are all called on it across openings.
    /// </summary>
    private readonly FeedbackViewModel __FeedbackViewModel;
    private readonly WinPEFeedbackViewModel __WinPEFeedbackViewModel;
    private readonly IWinPEService __WinPEService;
    private readonly IApplicationUpdater __ApplicationUpdater;
    private readonly IApplicationProcessMonitor __ApplicationProcessMonitor;
    private readonly IApplicationUpdateService __ApplicationUpdateService;
    /// <summary>
    /// Stays null until the first successful send and is restarted after each one, so only a
    /// success starts the 5-minute cooldown.
    /// </summary>
    private Stopwatch? __FeedbackTimer;

    [ObservableProperty]
    private ModalPopup? __ModalPopup;
    
    [ObservableProperty]
    private NavigationViewModel __NavigationViewModel;

    /// <summary>
    /// Recomputed from `HasReadyUpdates` by `CheckApplicationUpdatesStatus`, both at startup and on
    /// each `NewVersionAvailable` event.
    /// </summary>
    [ObservableProperty] 
    private bool __HasApplicationUpdates;
    
    /// <summary>
    /// Formatted once in the constructor by inserting the product name into the localized template.
    /// </summary>
    [ObservableProperty] 
    private string __UpdateAvailableText;

    public MainWindowsViewModel(NavigationViewModel navigationViewModel,
                                FeedbackViewModel feedbackViewModel,
                                WinPEFeedbackViewModel winPEFeedbackViewModel,
                                IWinPEService winPEService,
                                IApplicationUpdater applicationUpdater,
                                IApplicationProcessMonitor applicationProcessMonitor,
                                IApplicationUpdateService applicationUpdateService)
    {
        __FeedbackViewModel = feedbackViewModel;
        __WinPEFeedbackViewModel = winPEFeedbackViewModel;
        __WinPEService = winPEService;
        __ApplicationUpdater = applicationUpdater;
        __ApplicationProcessMonitor = applicationProcessMonitor;
        __ApplicationUpdateService = applicationUpdateService;
        
        NavigationViewModel = navigationViewModel;
        // Removed again in `Dispose`; the handler ignores the file path and only re-queries
        // whether updates are ready.
        __ApplicationUpdater.NewVersionAvailable += OnNewApplicationUpdate;
        UpdateAvailableText = string.Format(Str.Get("UpdateAvailableText"), "SelmeZa");
    }

    /// <summary>
    /// Открывает окно для оставления обратной связи, с предзаполненой системной информацией
    /// </summary>
    [RelayCommand]
    private async Task LeaveFeedback()
    {
        // Under WinPE the archive-logs flow replaces the normal feedback popup, and the cooldown
        // check is skipped.
        if (__WinPEService.IsRunningInWinPE())
        {
            await ShowWinPEFeedback();
            return;
        }

        if (__FeedbackTimer != null)
        {
            // Example: a send 3 minutes ago gives Elapsed 3 < 5, so an info message is shown and
            // no popup opens; once 5 minutes have passed the popup opens again.
            if (__FeedbackTimer.Elapsed.TotalMinutes < 5)
            {
                await App.ShowInformation
                (
                    Str.Get("Information"),
                    Str.Get("UI_FeedbackTimer"),
                    TextAlignment.Center
                );

                return;
            }
        }
        
        var popup = new PopupBuilder()
           .WithPrimaryButtonName(Str.Get("Send"))
           .WithSecondaryButtonName(Str.Get("Cancel"))
           .WithInnerTemplateName("FeedbackPopupTemplate")
           .WithViewModel(__FeedbackViewModel)
           .WithFocus("NameBox")
           .BuildActionPopup<FeedbackViewModel>();

        // Submit button must be enabled only when System info is ready, so it's binded to ViewModel via event
        popup.Initialized += OnFeedbackPopupInitialized;
        // The Send button starts disabled; the `Initialized` handler lets the view model enable it
        // once system info is ready.
        popup.CanApplyPrimaryAction = false;
        
        // Awaits until the user closes the popup; `CloseDialog` then removes it whichever button
        // was pressed.
        var dialogModel = await App.ShowDialog(popup);
        App.CloseDialog();

        if (dialogModel.Result == DialogResult.Ok)
        {
            // Sending happens only for Ok, and the timer starts only on success, so a failed send
            // can be retried immediately.
            var result = await __FeedbackViewModel.SendFeedback();

            if (result.IsSuccess)
            {
                await App.ShowInformation
                (
                    Str.Get("Information"),
                    Str.Get("Feedback_Send_Success"),
                    TextAlignment.Center
                );
                
                __FeedbackTimer = Stopwatch.StartNew();
                
            }
            else if (result.OriginalException is HttpRequestException)
            {
                // Network failures show the result's message as is, while other failures wrap it
                // in the `Feedback_Send_Error` template.
                await App.ShowError
                (
                    result.ErrorMessage
                );
            }
            else
            {
                await App.ShowError
                (
                    Str.Get("Feedback_Send_Error",result.ErrorMessage)
                );
            }
        }
        else // cancel
        {
             // Cancelling resets the shared view model, whereas a successful or failed send leaves
             // its state as it was.
             __FeedbackViewModel.Close();
        }
        
        popup.Initialized -= OnFeedbackPopupInitialized;
    }

    /// <summary>
    /// Loops while the user asks to archive logs. A cancelled path picker (null) or a failed save
    /// reopens the popup. The method returns after a successful save or when the popup is closed
    /// without a request.
    /// </summary>
    private async Task ShowWinPEFeedback()
    {
        while (await ShowWinPEFeedbackPopup())
        {
            string? archivePath = await __WinPEFeedbackViewModel.PickArchivePath();

            if (archivePath != null && await __WinPEFeedbackViewModel.SaveLogs(archivePath))
            {
                return;
            }
        }
    }

    private async Task<bool> ShowWinPEFeedbackPopup()
    {
        // Completes when the view model raises `ArchiveLogsRequested`, and races against the
        // dialog closing.
        var archiveLogsRequested = new TaskCompletionSource();
        var popup = new PopupBuilder()
            .WithCaption(Str.Get("Sidebar_LeaveFeedback"))
            .WithSecondaryButtonName(Str.Get("Close"))
            .WithInnerTemplateName("WinPEFeedbackPopupTemplate")
            .WithViewModel(__WinPEFeedbackViewModel)
            .BuildActionPopup<WinPEFeedbackViewModel>();

        // `TrySetResult` is used so that a second request event does not throw on the already
        // completed source.
        void OnArchiveLogsRequested(object? sender, EventArgs e)
            => archiveLogsRequested.TrySetResult();

        __WinPEFeedbackViewModel.ArchiveLogsRequested += OnArchiveLogsRequested;

        try
        {
            // Returns true only if the archive request finishes first; pressing Close completes
            // the `ShowDialog` task first and yields false.
            return await Task.WhenAny(App.ShowDialog(popup), archiveLogsRequested.Task) == archiveLogsRequested.Task;
        }
        finally
        {
            // Runs for both outcomes, so each loop iteration builds a fresh popup without a stale
            // handler or an open dialog.
            __WinPEFeedbackViewModel.ArchiveLogsRequested -= OnArchiveLogsRequested;
            App.CloseDialog();
        }
    }

    /// <summary>
    /// Binds Submit button to ViewModel
    /// </summary>
    private void OnFeedbackPopupInitialized(object? sender, EventArgs e)
    {
         __FeedbackViewModel.OnInitialized();
    }
    
    /// <summary>
    /// Закрыть ActionPopup
    /// </summary>
    [RelayCommand]
    private void CloseModalPopup()
    {
        App.CloseDialog();
    }

    /// <summary>
    /// Запуск процесса обновления
    /// </summary>
    [RelayCommand]
    private async Task UpdateApplication()
    {
        // The updater is not started while application processes are running; the user gets an
        // error and the method returns.
        if (__ApplicationProcessMonitor.IsApplicationProcessesRunning())
        {
            __Logger.LogInformation("Can't run updater because of running processes");
            await App.ShowError(Str.Get("UpdateErrorTextRunningProcesses"));
            
            return;
        }
        
        await __ApplicationUpdater.RunUpdater();
    }
    
    #region [IClient impl]
    
    /// <summary>
    /// [Client] Пользователю необходимо принять решение относительно дальнейших действий
    /// </summary>
    /// <param name="request">Запрос пользователю </param>
    public DialogModel? RequestActionDialog<TR>(UserRequestModel<TR> request)
    {
        // Stays null only if neither branch assigns it, which is turned into an exception below.
        DialogModel? dialogResult = null;
        
        // On the UI thread the dispatcher keeps running until the dialog task completes; from a worker thread the call
        // is marshalled to the dispatcher and the worker blocks until the user answers.
        if (global::Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
        {
            dialogResult = WaitOnUIThread(App.ShowActionDialog(request));
        }
        else
        {
            global::Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
            {
                dialogResult = await App.ShowActionDialog(request);
                
            }).GetAwaiter().GetResult();
        }
        
        if (dialogResult == null)
        {
            throw new ApplicationException("Can't get dialog result");
        }

        // Only positive results are returned; Cancel, No or any other result gives null, so
        // callers treat null as declined.
        return dialogResult.Result switch
        {
            DialogResult.Ok or DialogResult.ApplySettings or DialogResult.OpenExternal or DialogResult.Install or DialogResult.Proceed => dialogResult,
            _ => null
        };
    }

    /// <summary>
    /// [Client] Просит подтверждение пользователя
    /// </summary>
    /// <param name="request"></param> Запрос пользователю
    public UserAnswer Request(UserRequestModel request)
    {
        try
        {
            // Mapping: Cancel → Cancel, Ok or Yes → Yes, anything else including None → No; an
            // exception is logged and gives None.
            var dialogResult = DialogResult.None;
            
            if (global::Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
            {
                dialogResult = WaitOnUIThread(App.ShowDialog(request));
            }
            else
            {
                global::Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    dialogResult = await App.ShowDialog(request);
                }).GetAwaiter().GetResult();
            }

            if (dialogResult == DialogResult.Cancel)
                return (UserAnswer.Cancel);
                
            if (dialogResult == DialogResult.Ok || dialogResult == DialogResult.Yes)
                return (UserAnswer.Yes);

            return UserAnswer.No;
        }
        
        catch (Exception e)
        {
            __Logger.LogWarning($"Can't process UI request. Error => {e}");
            return UserAnswer.None;
        }
    }

    /// <summary>
    /// [Client] Просит оповещения пользователя
    /// </summary>
    /// <param name="request"></param>
    public void Notify(NotifyRequest request)
    {
        // Ignores the request content and only closes the current dialog.
        App.CloseDialog();
    }
    
    /// <summary>
    /// [Client] Показывает пользователю сообщение об ошибке
    /// </summary>
    /// <param name="message"></param>
    public void Message(MessageType type, string message)
    {
        var dialogResult = DialogResult.None;
        
        // Both branches block until the error dialog is dismissed, so the caller resumes only
        // after the user has seen the message.
        if (global::Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
        {
            WaitOnUIThread(App.ShowError(message));
        }
        else
        {
            global::Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
            {
                dialogResult = await App.ShowError(message);
            }).GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// [Client] Asks the user for a line of text, e.g. a network share's user name or password;
    /// a cancelled prompt gives empty text.
    /// </summary>
    public string RequestInput(string prompt, bool secure)
    {
        // If the dialog yields null, it is mapped below to an empty string, so callers never
        // receive null.
        string? input = null;

        if (global::Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
        {
            input = WaitOnUIThread(__DialogService.ShowInput(prompt, secure));
        }
        else
        {
            global::Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
            {
                input = await __DialogService.ShowInput(prompt, secure);
            }).GetAwaiter().GetResult();
        }

        return input ?? string.Empty;
    }
    #endregion
    
    /// <summary>
    /// Runs a nested dispatcher loop on the UI thread until the task finishes. The continuation is
    /// registered before the `IsCompleted` check, so a task that finishes in between still posts
    /// the `Cancel` that ends `MainLoop`. An already completed task skips the loop, and `GetResult`
    /// rethrows any task exception.
    /// </summary>
    private static TResult WaitOnUIThread<TResult>(Task<TResult> task)
    {
        var cts = new CancellationTokenSource();
        // The continuation runs on the thread pool, and `Post` queues the cancellation onto the UI
        // thread so that the running `MainLoop` sees it and exits.
        task.ContinueWith(_ => global::Avalonia.Threading.Dispatcher.UIThread.Post(() => cts.Cancel()), TaskScheduler.Default);
        if (!task.IsCompleted)
        {
            global::Avalonia.Threading.Dispatcher.UIThread.MainLoop(cts.Token);
        }
        return task.GetAwaiter().GetResult();
    }

    private void CheckApplicationUpdatesStatus()
    {
        HasApplicationUpdates = __ApplicationUpdateService.HasReadyUpdates();
    }

    private void OnNewApplicationUpdate(object? sender, string filePath)
    {
        CheckApplicationUpdatesStatus();
    }

    #region [Protected section]

    /// <summary>
    /// Disposes the base first, then detaches the update handler and finally disposes the
    /// navigation view model.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        
        // Some cleanup
        if (__ApplicationUpdater != null)
        {
            __ApplicationUpdater.NewVersionAvailable -= OnNewApplicationUpdate;
        }
        
        // Dsiposing navigation
        __NavigationViewModel?.Dispose();
    }
    #endregion

    #region
    /// <summary>
    /// Startup entry point: it either launches a pending update or refreshes the update flag and
    /// resends stored feedback, never both.
    /// </summary>
    public void InitialLoad()
    {
        // After update via installer check is there another available updates (installer copies .old file after app was closed)
        if (!__ApplicationProcessMonitor.IsApplicationProcessesRunning() && __ApplicationUpdateService.HasReadyUpdates())
        {
            // Task api has issue with managing file locks, so better to run task manually and return from this method after
            _ = Task.Run(()=>__ApplicationUpdater.RunUpdater());
        }
        else
        {
            CheckApplicationUpdatesStatus();
            
            // Runs only in the branch where no update was launched at startup.
            __FeedbackViewModel.SendStoredFeedback();
        }
    }
    
    /// <summary>
    /// [Client] Отображает прогресс выполнения операции
    /// </summary>
    /// <returns>true, если операция была отменена пользователем</returns>
    public bool Loading<T>(LoadingParameter<T> parameter)
    {
        // Stays None if neither branch assigns it, which makes the method return false.
        DialogResult dialogResult = DialogResult.None;
        
        if (global::Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
        {
            dialogResult = WaitOnUIThread(App.ShowLoading<T>(parameter));
        }
        else
        {
            // From a worker thread, `InvokeAsync` marshals the dialog to the UI thread and
            // `GetResult` blocks until the loading dialog closes.
            global::Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
            {
                dialogResult = await App.ShowLoading<T>(parameter);
                
            }).GetAwaiter().GetResult();
        }

        // True only for an Ok result; Cancel, None or any other result gives false.
        return dialogResult == DialogResult.Ok;
    }

    #endregion
}
