using System.Collections.Concurrent;
using System.Runtime.Versioning;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Infrastructure.Services.Devices;

// Serializes every blocking command against the same drive.
//
// Commands against one drive are sequential by construction, so callers that
// each talk to the same device must take turns: one gate per device path,
// entered by one caller at a time.
public class DriveAccessGate : IBlockingCommandGuard
{
    // One gate per drive, held for as long as the caller is busy talking to it.
    readonly ConcurrentDictionary<string, SemaphoreSlim> __Gates = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A device without a path maps to the empty-string key, so all such devices share one gate.
    /// The caller must dispose the result to let the next caller in; cancellation throws before
    /// anything is held.
    /// </summary>
    public async Task<IDisposable> Enter(DeviceInfo device, CancellationToken token = default)
    {
        var gate = __Gates.GetOrAdd(device.DevicePath ?? string.Empty, static _ => new SemaphoreSlim(1, 1));
        await gate.WaitAsync(token);
        return new Release(gate);
    }

    /// <summary>
    /// Returned only after the wait succeeded, so disposing it always pays back a slot that was
    /// actually taken.
    /// </summary>
    sealed class Release(SemaphoreSlim gate) : IDisposable
    {
        int __IsReleased;

        public void Dispose()
        {
            // The gate must be released exactly once, however many times
            // this is disposed.
            if (Interlocked.Exchange(ref __IsReleased, 1) == 0)
            {
                gate.Release();
            }
        }
    }
}
