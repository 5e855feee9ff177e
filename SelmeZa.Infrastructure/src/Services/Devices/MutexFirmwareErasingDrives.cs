using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB;

namespace SelmeZa.Infrastructure.Services.Devices;

/// <summary>
/// Marks a drive under a firmware erase with a named mutex per drive, so every process on the
/// machine sees the mark. The mutex only exists while some process keeps it open; nobody waits
/// on it.
/// </summary>
public class MutexFirmwareErasingDrives : IFirmwareErasingDrives
{
    private const string MUTEX_PREFIX = "SelmeZa_FirmwareErase_";

    // The database is opened only when a data source is looked up, not when drives are listed.
    private readonly IServiceProvider __ServiceProvider;
    private readonly Lock __Lock = new();
    // Marks held by this process, counted, so it never reads its own mark as another's.
    private readonly Dictionary<string, int> __OwnMarks = [];

    public MutexFirmwareErasingDrives(IServiceProvider serviceProvider)
    {
        __ServiceProvider = serviceProvider;
    }

    public IDisposable MarkErasing(DeviceInfo device)
    {
        var name = MutexName(device.SystemId);
        var mutex = new Mutex(false, name);
        using (__Lock.EnterScope())
        {
            __OwnMarks[name] = __OwnMarks.GetValueOrDefault(name) + 1;
        }

        return new Mark(this, name, mutex);
    }

    public bool IsBeingErasedByAnotherProcess(string systemId)
    {
        if (string.IsNullOrEmpty(systemId))
            return false;

        var name = MutexName(systemId);
        using (__Lock.EnterScope())
        {
            if (__OwnMarks.ContainsKey(name))
                return false;
        }

        return IsMarked(name);
    }

    public DeviceEntity FindDataSourceOfErasingDrive(string systemId)
    {
        if (string.IsNullOrEmpty(systemId) || !IsMarked(MutexName(systemId)))
            return null;

        return __ServiceProvider.GetRequiredService<IProcessesRepository>()
                                .FindDataSourcesByLastSystemId(systemId).FirstOrDefault();
    }

    private static bool IsMarked(string name)
    {
        try
        {
            bool exists = Mutex.TryOpenExisting(name, out var existing);
            existing?.Dispose();
            return exists;
        }
        catch (UnauthorizedAccessException)
        {
            // A mutex made by an elevated process may refuse to open, but it exists.
            return true;
        }
    }

    /// <summary>
    /// System ids hold backslashes, which a mutex name may not; a hash of the id is used instead.
    /// </summary>
    private static string MutexName(string systemId) =>
        MUTEX_PREFIX + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(systemId.ToUpperInvariant())));

    private void Unmark(string name, Mutex mutex)
    {
        using (__Lock.EnterScope())
        {
            if (__OwnMarks.TryGetValue(name, out var count))
            {
                if (count <= 1)
                    __OwnMarks.Remove(name);
                else
                    __OwnMarks[name] = count - 1;
            }
        }

        mutex.Dispose();
    }

    private sealed class Mark(MutexFirmwareErasingDrives owner, string name, Mutex mutex) : IDisposable
    {
        private int __Disposed;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref __Disposed, 1) == 0)
                owner.Unmark(name, mutex);
        }
    }
}
