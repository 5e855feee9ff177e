/*
 * Reference-counted pause switch: each BeginPause returns a token, and observation counts as
 * paused while any token is undisposed. PausedChanged is raised with true when the count goes from
 * zero to one, and with false when it drops back to zero.
 */
using SelmeZa.Common.Interfaces.Devices;
using System.Threading;

namespace SelmeZa.Infrastructure.Services.Wrappers;

public sealed class DeviceObservationPauser : IDeviceObservationPauser
{
    private int __RefCount;
    private readonly object __EventLock = new();

    public bool IsPaused => Volatile.Read(ref __RefCount) > 0;

    public event EventHandler<bool>? PausedChanged;

    public IDisposable BeginPause()
    {
        if (Interlocked.Increment(ref __RefCount) == 1)
        {
            lock (__EventLock)
            {
                // Re-reading under the event lock stops a release that raced in between from being
                // followed by a stale true after the count returned to zero.
                if (Volatile.Read(ref __RefCount) > 0)
                {
                    PausedChanged?.Invoke(this, true);
                }
            }
        }

        return new Token(this);
    }

    private void Release()
    {
        if (Interlocked.Decrement(ref __RefCount) != 0)
        {
            return;
        }

        lock (__EventLock)
        {
            if (Volatile.Read(ref __RefCount) == 0)
            {
                PausedChanged?.Invoke(this, false);
            }
        }
    }

    private sealed class Token : IDisposable
    {
        private readonly DeviceObservationPauser __Owner;
        private int __Disposed;

        public Token(DeviceObservationPauser owner)
        {
            __Owner = owner ?? throw new ArgumentNullException(nameof(owner));
        }

        public void Dispose()
        {
            // Exchange makes Dispose idempotent, so disposing one token twice decrements the count
            // only once.
            if (Interlocked.Exchange(ref __Disposed, 1) == 0)
            {
                __Owner.Release();
            }
        }
    }
}
