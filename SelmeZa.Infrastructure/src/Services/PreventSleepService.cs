/*
 * Keeps the system from sleeping on request by setting the Windows thread execution state from one
 * background loop started in the constructor. Callers only record a pending state under __Sync.
 * Every 30 seconds the loop applies that state if it differs from the last applied one, so a
 * change can take up to 30 seconds to take effect. Dispose ends the loop after its current sleep.
 */
using SelmeZa.Common.Interfaces;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace SelmeZa.Infrastructure.Services;
internal class PreventSleepService : IPreventSleepService, IDisposable
{
    [Flags]
    private enum ExecutionState : uint
    {
        EsAwaymodeRequired = 64u,
        EsContinuous = 2147483648u,
        EsDisplayRequired = 2u,
        EsSystemRequired = 1u
    }

    private ExecutionState __CurrentState = ExecutionState.EsContinuous;
    private ExecutionState __PendingState = ExecutionState.EsContinuous;
    private object __Sync = new object();

    private bool __Disposed;

    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern ExecutionState SetThreadExecutionState(ExecutionState esFlags);

    public PreventSleepService()
    {
        Task.Run(SingleThread);
    }

    public void AllowSleep()
    {
        lock (__Sync)
        {
            // EsContinuous alone clears the earlier system and away-mode requirements, which lets
            // the system sleep again.
            __PendingState = ExecutionState.EsContinuous;
        }
    }

    public void PreventSleep()
    {
        lock (__Sync)
        {
            __PendingState = ExecutionState.EsAwaymodeRequired | ExecutionState.EsSystemRequired | ExecutionState.EsContinuous;
        }
    }

    private void SingleThread()
    {
        while (!__Disposed)
        {
            lock (__Sync)
            {
                if (__CurrentState != __PendingState)
                {
                    _ = SetThreadExecutionState(__PendingState);
                    __CurrentState = __PendingState;
                }
            }
            Thread.Sleep(30000);
        }
    }

    public void Dispose()
    {
        if (__Disposed)
        {
            return;
        }

        __Disposed = true;
    }
}
