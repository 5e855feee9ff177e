using System.Runtime.InteropServices;

namespace SelmeZa.Infrastructure.Native;

/// <summary>
/// An open handle to a drive, closed on Dispose. A handle that failed to open stays usable as an
/// object: IsOpen is false and OpenError holds the Win32 error.
/// </summary>
public sealed class DriveIoHandle : IDisposable
{
    private IntPtr __Value;

    private DriveIoHandle(IntPtr value, int openError)
    {
        __Value = value;
        OpenError = openError;
    }

    public IntPtr Value => __Value;

    public bool IsOpen => __Value != IntPtr.Zero;

    public int OpenError { get; }

    /// <summary>Read-write access, for commands.</summary>
    public static DriveIoHandle Open(int driveId) => Open(WinApi.PhysicalDrivePath(driveId));

    public static DriveIoHandle Open(string path) => Create(path, WinApi.GENERIC_READ | WinApi.GENERIC_WRITE);

    /// <summary>No data access, for query IOCTLs.</summary>
    public static DriveIoHandle OpenForQuery(int driveId) => OpenForQuery(WinApi.PhysicalDrivePath(driveId));

    public static DriveIoHandle OpenForQuery(string path) => Create(path, 0);

    private static DriveIoHandle Create(string path, uint access)
    {
        var handle = WinApi.Open(path, access);
        return new DriveIoHandle(handle, handle == IntPtr.Zero ? Marshal.GetLastWin32Error() : 0);
    }

    public void Dispose() => WinApi.SafeCloseHandle(Interlocked.Exchange(ref __Value, IntPtr.Zero));
}
