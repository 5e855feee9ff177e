using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Native.Storage;

namespace SelmeZa.Infrastructure.Services.Devices;

/// <summary>
/// The one set of drives this process found unreadable. A drive may carry several reasons at
/// once; the newest one still set is the one reported. While a drive is listed, a shareable
/// read handle is held open on it (Windows only), and it is closed with the last reason.
/// </summary>
public class HeldOpenUnreadableDrives : IUnreadableDrives
{
    private readonly Lock __Lock = new();
    private readonly Dictionary<string, (List<UnreadableReason> Reasons, IDisposable Hold)> __Drives =
        new(StringComparer.OrdinalIgnoreCase);

    public event EventHandler<string> Changed;

    public void Add(string devicePath, UnreadableReason reason)
    {
        if (string.IsNullOrEmpty(devicePath) || reason == UnreadableReason.None)
            return;

        using (__Lock.EnterScope())
        {
            if (!__Drives.TryGetValue(devicePath, out var entry))
            {
                entry = ([], OperatingSystem.IsWindows() ? DriveReadHold.Open(devicePath) : null);
                __Drives[devicePath] = entry;
            }

            // Added again, a reason moves to the end and becomes the reported one.
            entry.Reasons.Remove(reason);
            entry.Reasons.Add(reason);
        }

        Changed?.Invoke(this, devicePath);
    }

    public void Remove(string devicePath, UnreadableReason reason)
    {
        if (string.IsNullOrEmpty(devicePath))
            return;

        using (__Lock.EnterScope())
        {
            if (!__Drives.TryGetValue(devicePath, out var entry) || !entry.Reasons.Remove(reason))
                return;

            if (entry.Reasons.Count == 0)
            {
                __Drives.Remove(devicePath);
                entry.Hold?.Dispose();
            }
        }

        Changed?.Invoke(this, devicePath);
    }

    public void Remove(string devicePath)
    {
        if (string.IsNullOrEmpty(devicePath))
            return;

        using (__Lock.EnterScope())
        {
            if (!__Drives.Remove(devicePath, out var entry))
                return;

            entry.Hold?.Dispose();
        }

        Changed?.Invoke(this, devicePath);
    }

    public UnreadableReason ReasonOf(string devicePath)
    {
        if (string.IsNullOrEmpty(devicePath))
            return UnreadableReason.None;

        using (__Lock.EnterScope())
        {
            return __Drives.TryGetValue(devicePath, out var entry) ? entry.Reasons[^1] : UnreadableReason.None;
        }
    }
}
