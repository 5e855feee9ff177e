using System.Runtime.InteropServices;

namespace SelmeZa.Infrastructure.Native;

/// <summary>
/// kernel32 calls for opening drives and volumes and sending them IOCTLs.
/// </summary>
public static class WinApi
{
    public const uint GENERIC_READ = 0x80000000;
    public const uint GENERIC_WRITE = 0x40000000;
    /// <summary>
    /// This is FILE_SHARE_READ | FILE_SHARE_WRITE (1 | 2), so the open does not fail while other
    /// processes hold the drive.
    /// </summary>
    public const uint FILE_SHARE_READWRITE = 0x00000003;
    public const uint OPEN_EXISTING = 3;

    /// <summary>
    /// CreateFile reports failure with this value (-1), not with zero.
    /// </summary>
    private static readonly IntPtr INVALID_HANDLE = new(-1);

    [DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern IntPtr CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes,
        uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

    [DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern IntPtr CreateFile(string fileName, uint desiredAccess, Variables.FILE_SHARE_FLAGS shareMode, IntPtr securityAttributes,
        Variables.CREATION_OPTION creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool CloseHandle(IntPtr handle);

    /// <summary>
    /// This is the raw entry point. The public wrappers copy its out count into a ref parameter.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool DeviceIoControlNative(IntPtr device, uint ioControlCode, IntPtr inBuffer, uint inBufferSize,
        IntPtr outBuffer, uint outBufferSize, out uint bytesReturned, IntPtr overlapped);

    [DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool DeviceIoControl(IntPtr device, uint ioControlCode, ref Structs.SET_DISK_ATTRIBUTES inBuffer, uint inBufferSize,
        IntPtr outBuffer, uint outBufferSize, out uint bytesReturned, IntPtr overlapped);

    /// <summary>
    /// bytesReturned is overwritten even when the call fails.
    /// </summary>
    public static bool DeviceIoControl(IntPtr device, uint ioControlCode, IntPtr inBuffer, uint inBufferSize,
        IntPtr outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped)
    {
        bool result = DeviceIoControlNative(device, ioControlCode, inBuffer, inBufferSize, outBuffer, outBufferSize, out uint returned, overlapped);
        bytesReturned = returned;
        return result;
    }

    /// <summary>
    /// Only outBuffer is pinned. outBufferSize is taken as given rather than derived from
    /// sizeof(T), so it must not exceed the size of T.
    /// </summary>
    public static unsafe bool DeviceIoControl<T>(IntPtr device, uint ioControlCode, IntPtr inBuffer, uint inBufferSize,
        ref T outBuffer, uint outBufferSize, out uint bytesReturned, IntPtr overlapped) where T : unmanaged
    {
        fixed (T* output = &outBuffer)
        {
            return DeviceIoControlNative(device, ioControlCode, inBuffer, inBufferSize, (IntPtr)output, outBufferSize, out bytesReturned, overlapped);
        }
    }

    /// <summary>
    /// This pins only the first element. outBufferSize must cover the memory that follows it.
    /// </summary>
    public static unsafe bool DeviceIoControl(IntPtr device, uint ioControlCode, IntPtr inBuffer, uint inBufferSize,
        ref byte outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped)
    {
        fixed (byte* output = &outBuffer)
        {
            bool result = DeviceIoControlNative(device, ioControlCode, inBuffer, inBufferSize, (IntPtr)output, outBufferSize, out uint returned, overlapped);
            bytesReturned = returned;
            return result;
        }
    }

    /// <summary>
    /// fixed on a null or empty array yields a null pointer, so such arrays reach the driver as
    /// null buffers.
    /// </summary>
    public static unsafe bool DeviceIoControl(IntPtr device, uint ioControlCode, byte[] inBuffer, uint inBufferSize,
        byte[] outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped)
    {
        fixed (byte* input = inBuffer)
        fixed (byte* output = outBuffer)
        {
            bool result = DeviceIoControlNative(device, ioControlCode, (IntPtr)input, inBufferSize, (IntPtr)output, outBufferSize, out uint returned, overlapped);
            bytesReturned = returned;
            return result;
        }
    }

    /// <summary>
    /// volumeName is the first element of a char buffer, and bufferLength counts characters, not
    /// bytes.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "FindFirstVolumeW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern IntPtr FindFirstVolume(ref char volumeName, uint bufferLength);

    [DllImport("kernel32.dll", EntryPoint = "FindNextVolumeW", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool FindNextVolume(IntPtr findVolume, ref char volumeName, uint bufferLength);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool FindVolumeClose(IntPtr findVolume);

    /// <summary>
    /// The path list comes back as null-separated strings ending in an extra null. returnLength
    /// counts characters.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GetVolumePathNamesForVolumeNameW", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetVolumePathNamesForVolumeName(ref char volumeName, ref char volumePathNames, uint bufferLength, out uint returnLength);

    /// <summary>
    /// Closes a handle unless it is zero or INVALID_HANDLE_VALUE.
    /// </summary>
    public static bool SafeCloseHandle(IntPtr handle)
    {
        // Returning false here lets callers pass the result of a failed open without checking it
        // first.
        if (handle == IntPtr.Zero || handle == INVALID_HANDLE)
            return false;
        return CloseHandle(handle);
    }

    public static string PhysicalDrivePath(int physicalDriveId) => $@"\\.\PhysicalDrive{physicalDriveId}";

    /// <summary>
    /// A read-write handle for commands to \\.\PhysicalDriveN; IntPtr.Zero when it can't be opened.
    /// </summary>
    public static IntPtr GetIoCtrlHandle(int physicalDriveId) =>
        Open(PhysicalDrivePath(physicalDriveId), GENERIC_READ | GENERIC_WRITE);

    /// <summary>
    /// A handle with no data access, enough for query IOCTLs; IntPtr.Zero when it can't be opened.
    /// </summary>
    public static IntPtr GetQueryIoCtrlHandle(int physicalDriveId) => GetQueryIoCtrlHandle(PhysicalDrivePath(physicalDriveId));

    public static IntPtr GetQueryIoCtrlHandle(string devicePath) => Open(devicePath, 0);

    internal static IntPtr Open(string path, uint access)
    {
        try
        {
            var handle = CreateFile(path, access, FILE_SHARE_READWRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            // Failure is mapped to zero, so callers of Open only ever test against IntPtr.Zero.
            return handle == INVALID_HANDLE ? IntPtr.Zero : handle;
        }
        catch (Exception exception) when (exception is DllNotFoundException or EntryPointNotFoundException)
        {
            return IntPtr.Zero;
        }
    }
}
