using System;
using System.Threading;

namespace SelmeZa.Installer.Desktop;

/// <summary>
/// The process owning this named mutex is the primary instance; the Global prefix makes it visible
/// across user sessions.
/// </summary>
public class SingleInstanceController : IDisposable
{
    private SingleInstanceController()
    {
        // Use a unique, non-configurable name with a proper scope prefix
        __Mutex = new Mutex(false, MutexName);
    }

    public static SingleInstanceController Create()
    {
        var controller = new SingleInstanceController();
        try
        {
            // Zero timeout polls without blocking; false means another process holds the mutex.
            controller.__HasHandle = controller.__Mutex.WaitOne(TimeSpan.Zero, true);
        }
        catch (AbandonedMutexException)
        {
            // Previous process crashed while owning the mutex – treat as success
            controller.__HasHandle = true;
        }
        return controller;
    }

    /// <summary>
    /// False after Dispose even if ownership was gained.
    /// </summary>
    public bool IsSingleInstance => __HasHandle && !__Disposed;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (__Disposed || !disposing)
            return;

        lock (__Lock)
        {
            if (__Disposed)
                return;

            try
            {
                // ReleaseMutex throws ApplicationException unless called on the owning thread; the
                // mutex is disposed either way.
                if (__HasHandle)
                {
                    __Mutex.ReleaseMutex();
                    __HasHandle = false;
                }
            }
            catch (ApplicationException)
            {
                // Mutex wasn't owned by this thread
            }
            finally
            {
                __Mutex?.Dispose();
                __Disposed = true;
            }
        }
    }

    // Use a unique, non-obvious, non-configurable name with a proper prefix
    private const string MutexName = "Global\\MD_Installer_1D7178A9E44945968E1ABB219BDF6CC3";
    private readonly Mutex __Mutex;
    private readonly object __Lock = new();
    private volatile bool __HasHandle;
    private volatile bool __Disposed;
}
