using Avalonia.Controls;
using Microsoft.Extensions.Logging;
using SelmeZa.Common;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.UI.Views;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelmeZa.UI.Services;

/// <summary>
/// Shows a cancellable shutdown window once no job is running and at least one successful job asked
/// for shutdown.
/// </summary>
public class ShutdownComputerService : IShutdownComputerService
{
    private readonly IRunningProcessesService __RunningProcessesService;
    private readonly IUIThreadService __UIThreadService;
    private readonly ILogger<IShutdownComputerService> __Logger;

    /// <summary>
    /// Read and written only through Interlocked, so a second handler call cannot open a second
    /// window.
    /// </summary>
    private int __IsWindowOpen; // 0 = false, 1 = true. Sadly Interlocked doesn't work with bool.
    /// <summary>
    /// Stays true after the asking job ends, so a later job finishing last still triggers the
    /// window; cleared only once the window closes.
    /// </summary>
    private bool __IsShutdownScheduled;

    public ShutdownComputerService(IRunningProcessesService runningProcessesService, IUIThreadService threadService, ILogger<IShutdownComputerService> logger)
    {
        __RunningProcessesService = runningProcessesService;
        __UIThreadService = threadService;
        __Logger = logger;
    }

    /// <summary>
    /// Must be called once; each call adds another subscription and the handler would run more than
    /// once per ended job.
    /// </summary>
    public void Init()
    {
        __RunningProcessesService.ProcessEnded += ProcessEndedHandler;
    }

    private void ProcessEndedHandler(object sender, IProcess process)
    {
        // Only successful jobs can request shutdown; failed or cancelled ones leave the flag as it
        // is.
        if (process.Status == ProcessStatus.Success)
        {
            var withShutdownOnSuccessSettings = process.GetSettings<IWithShutdownOnSuccess>();
            if (withShutdownOnSuccessSettings?.ShutdownOnSuccess == true)
                __IsShutdownScheduled = true;
        }

        // If shutdown is not scheduled or there are still running processes, return
        if (!__IsShutdownScheduled || __RunningProcessesService.HasRunningProcesses)
            return;

        // Schedule the shutdown
        __UIThreadService.InvokeInUIThread(async () =>
        {
            try
            {
                // isWindowOpen == 1 means that the shutdown notification window is already open
                // isWindowOpen == 0 means that the shutdown notification window is not open
                // So we can continue
                // Compare exchange compare the value in the address of isWindowOpen
                // If the value is equal to (the third parameter) 0, set the value to 1 (set the First parameter as a value)
                // and return 0 (the value in the address of isWindowOpen)
                // If the value is not equal to 0, return the value (won't set the new value)
                if (Interlocked.CompareExchange(ref __IsWindowOpen, 1, 0) == 1)
                    return;

                try
                {
                    // Show dialog window where we can cancel the shutdown
                    await OpenNotificationWindow();
                }
                finally
                {
                    // Set isWindowOpen to 0 to make the way to show the shutdown notification window again
                    Interlocked.Exchange(ref __IsWindowOpen, 0);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged here because nothing awaits the async lambda.
                __Logger.LogError(ex, "An error occurred while opening the shutdown notification window.");
            }
        });
    }

    /// <summary>
    /// Completes only when the window closes, which keeps the window flag set for the whole time it
    /// is visible.
    /// </summary>
    private async Task OpenNotificationWindow()
    {
        var tcs = new TaskCompletionSource<bool>();
        var window = new ShutdownNotificationWindow();

        EventHandler? handler = null;
        handler = (s, e) =>
        {
            // Unhooking keeps the handler from running again and keeping the completion source
            // alive.
            window.Closed -= handler;
            tcs.TrySetResult(true);
        };
        window.Closed += handler;
        window.Show();

        await tcs.Task;
        // Clears the request after the window closes, so a later job must ask for shutdown again.
        __IsShutdownScheduled = false;
    }
}
