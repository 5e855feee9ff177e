/*
 * Watches running processes and shows a shutdown notification window on the UI thread once a
 * finished process asked for shutdown on success and no processes remain running. Init must be
 * called first to subscribe to ProcessEnded. The scheduled flag persists across process ends until
 * the window closes, and an interlocked flag keeps at most one window open.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelmeZa.Common;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.UI.Services;
using SelmeZa.UI.Views;
using Avalonia.Controls;

namespace SelmeZa.Infrastructure.Services;

public class ShutdownComputerService : IShutdownComputerService
{
    private readonly IRunningProcessesService __RunningProcessesService;
    private readonly IDialogService __DialogService;
    private readonly IUIThreadService __UIThreadService;
    private readonly WindowStateService __WindowStateService;

    /// <summary>
    /// An int rather than a bool so Interlocked can swap it; 1 means a notification window is
    /// showing, 0 means none.
    /// </summary>
    private int __IsWindowOpen;
    private bool __IsShutdownScheduled;

    public ShutdownComputerService(
        IRunningProcessesService runningProcessesService,
        IDialogService dialogService,
        IUIThreadService threadService,
        WindowStateService windowStateService)
    {
        this.__RunningProcessesService = runningProcessesService;
        this.__DialogService = dialogService;
        this.__UIThreadService = threadService;
        this.__WindowStateService = windowStateService;
    }

    public void Init()
    {
        this.__RunningProcessesService.ProcessEnded += ProcessEndedHandler;
    }

    private void ProcessEndedHandler(object? sender, IProcess process)
    {
        if (process.Status == ProcessStatus.Finished)
        {
            // Settings that do not implement IWithShutdownOnSuccess give null, which counts as
            // false.
            var schouldShutdown = process.GetSettings<IWithShutdownOnSuccess>()?.ShutdownOnSuccess ?? false;

            if (schouldShutdown)
            {
                this.__IsShutdownScheduled = true;
            }
        }

        // Runs for every ended process, so a shutdown scheduled earlier fires when the last
        // running process ends, even if that process failed.
        if (!this.__IsShutdownScheduled || this.__RunningProcessesService.HasRunningProcesses)
        {
            return;
        }

        this.__UIThreadService.InvokeInUIThread(async () =>
        {
            // Swaps 0 to 1; if it was already 1, another window is open and this call returns.
            if (Interlocked.CompareExchange(ref this.__IsWindowOpen, 1, 0) == 1)
                return;
            try
            {
                await OpenNotificationWindow();
            }
            finally
            {
                Interlocked.Exchange(ref this.__IsWindowOpen, 0);
            }
        });
    }

    private async Task OpenNotificationWindow()
    {
        var tcs = new TaskCompletionSource<bool>();

        var window = new ShutdownNotificationWindow();

        // Declared before assignment so the lambda can unsubscribe itself.
        EventHandler handler = null!;
        handler = (s, e) =>
        {
            window.Closed -= handler;
            tcs.TrySetResult(true);
        };

        window.Closed += handler;

        window.Show();

        await tcs.Task;

        this.__IsShutdownScheduled = false;
    }
}
