/*
 * Low-level drive operations: open and close a DeviceStream by path, and query or toggle mount,
 * offline and read-only state through a native handle.
 */
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces.Devices;

public interface IDeviceOperation
{
    DeviceStream OpenDevice(string devicePath, OpenMode mode);
    void CloseDevice(DeviceStream stream, bool updateProperties = true);
    bool IsMount(nint handle);
    bool IsOffline(nint handle);
    bool OfflineDevice(nint handle, bool enable);
    bool ReadOnlyDevice(nint handle, bool enable);
    /// <summary>
    /// Takes a path rather than a handle, unlike the state calls above it.
    /// </summary>
    bool IsSystemDisk(string path);
}
