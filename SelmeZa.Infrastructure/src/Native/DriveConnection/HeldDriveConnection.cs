using System.Runtime.Versioning;
using SelmeZa.Infrastructure.Native.Storage;

namespace SelmeZa.Infrastructure.Native.DriveConnection;

/// <summary>
/// A connection by device interface path that holds a query handle on the drive for as long as it
/// lives, so a long command (erase, format) can tell when the drive it was sent to went away.
/// Command handles are still opened per command from the path.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class HeldDriveConnection : IDriveConnection, IDisposable
{
    private readonly string __DevicePath;
    private readonly DriveIoHandle __Held;

    public HeldDriveConnection(string devicePath)
    {
        __DevicePath = devicePath;
        __Held = DriveIoHandle.OpenForQuery(devicePath);
    }

    /// <summary>
    /// Resolved from the held handle, so the number is that of the drive held, or -1 once it is
    /// gone.
    /// </summary>
    public int CurrentDriveNumber =>
        __Held.IsOpen && WinStorageDevice.TryGetDeviceNumber(__Held.Value, out int number) ? number : -1;

    /// <summary>
    /// Gone when the held handle no longer answers and the path no longer resolves to a drive.
    /// </summary>
    public bool IsGone => CurrentDriveNumber < 0 && !WinStorageDevice.TryGetDeviceNumber(__DevicePath, out _);

    public DriveIoHandle OpenForQuery() => DriveIoHandle.OpenForQuery(__DevicePath);

    public DriveIoHandle OpenForCommands() => DriveIoHandle.Open(__DevicePath);

    public void Dispose() => __Held.Dispose();
}
