/*
 * Keeps a single running instance by means of a named mutex. When a later instance fails to take
 * the mutex, it restores and focuses the main window of another process with the same name.
 * Dispose releases whatever mutex Lock acquired.
 */
using SelmeZa.Common.Interfaces;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace SelmeZa.Infrastructure.Services.Wrappers;

public class WindowsSingleApplicationService : ISingleApplicationService, IDisposable
{
    private const string MUTEX_NAME = "mdrive_instance";
    private const int SW_RESTORE = 9;

    private Mutex? __Mutex;

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll")]
    private static extern bool IsIconic(IntPtr hWnd);

    public bool Lock()
    {
        // If the existing mutex can be taken at once, this instance becomes its owner. Otherwise
        // another instance holds it, and Lock brings that instance's window forward and returns
        // false.
        if (Mutex.TryOpenExisting(MUTEX_NAME, out Mutex? mutex))
        {
            if (mutex.WaitOne(0))
            {
                __Mutex = mutex;
                return true;
            }
            BringToFront();
            return false;
        }
        __Mutex = new Mutex(initiallyOwned: true, name: MUTEX_NAME);
        _ = __Mutex.WaitOne();
        return true;
    }

    /// <summary>
    /// After a failed Lock, __Mutex is still null, so Dispose does nothing.
    /// </summary>
    public void Dispose()
    {
        __Mutex?.ReleaseMutex();
        __Mutex?.Dispose();
    }

    private static void BringToFront()
    {
        // Picks the first other process with the same name. If none is found, or that process has
        // no main window, nothing changes.
        Process? process = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName)
            .FirstOrDefault(p => p.Id != Process.GetCurrentProcess().Id);

        IntPtr hWnd = process?.MainWindowHandle ?? IntPtr.Zero;
        if (hWnd == IntPtr.Zero)
        {
            return;
        }

        if (IsIconic(hWnd))
        {
            _ = ShowWindow(hWnd, SW_RESTORE);
        }

        _ = SetForegroundWindow(hWnd);
    }
}
