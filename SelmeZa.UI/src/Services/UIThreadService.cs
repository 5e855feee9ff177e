using Avalonia.Threading;
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Interfaces;
using System;
using System.Threading.Tasks;

namespace SelmeZa.UI.Services;

public class UIThreadService : IUIThreadService
{
    private readonly ILogger<UIThreadService> __Logger;
    public UIThreadService(ILogger<UIThreadService> logger)
    {
        __Logger = logger;
    }

    
    /// <summary>
    /// The returned task completes once the action has run on the UI thread.
    /// </summary>
    public Task InvokeInUIThreadAsync(Action action)
    {
        Task task = Task.CompletedTask;
        ExecuteActionOnUIThread(action, () => task = InvokeOnDispatcherAsync(action));

        return task;
    }

    private static async Task InvokeOnDispatcherAsync(Action action)
    {
        await Dispatcher.UIThread.InvokeAsync(action);
    }

    /// <summary>
    /// Runs the action right away on the UI thread, otherwise blocks the caller until the
    /// dispatcher has run it.
    /// </summary>
    public void InvokeInUIThread(Action action)
    {
        ExecuteActionOnUIThread(action, () => Dispatcher.UIThread.Invoke(action));
    }

    /// <summary>
    /// Runs the action inline when already on the UI thread; only calls from other threads are
    /// queued.
    /// </summary>
    public void PostInUIThread(Action action)
    {
        ExecuteActionOnUIThread(action, () => Dispatcher.UIThread.Post(action));
    }

    private void ExecuteActionOnUIThread(Action action, Action dispatcherAction)
    {
        try
        {
            // Running inline here avoids going through the dispatcher when the caller is already
            // on the UI thread.
            if (Dispatcher.UIThread.CheckAccess())
            {
                // we're already on the UI thread, so just execute the action
                action();
            }
            else
            {
                // If we doesn't have access to the UI thread, we need to dispatch it to the UI thread,
                dispatcherAction();
            }
        }
        catch
        {
            // The exception is dropped and never reaches the caller; only this warning is logged.
            __Logger.LogWarning("Error in PostInUIThread");
        }
    }
}
