using Microsoft.Win32.SafeHandles;
using SelmeZa.Common.Emulators;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Infrastructure.Services.Wrappers;

namespace SelmeZa.Infrastructure.Services.Emulators;

/// <summary>
/// An emulated drive backed by an image file, read-write. Its size is the file's length when it
/// is added; like a drive it does not grow, so writes past the end are cut off. As with
/// DeviceEmulator, Dispose only unlocks, so the one instance can be handed out repeatedly; the
/// file is closed by Close when the emulator is removed.
/// </summary>
internal sealed class FileDeviceEmulator : IDevice
{
    private const int SECTOR_SIZE = 512;

    private readonly SafeFileHandle __Handle;
    private readonly DeviceLock __DeviceLock;

    public FileDeviceEmulator(IDeviceLockService deviceLockService, string path)
    {
        FilePath = Path.GetFullPath(path);
        __Handle = File.OpenHandle(FilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
        SizeInBytes = RandomAccess.GetLength(__Handle);
        Model = Path.GetFileName(FilePath);
        NameId = DeviceId.FromIDevice(this);
        __DeviceLock = new DeviceLock(deviceLockService, NameId);
    }

    public string FilePath { get; }
    public long SizeInBytes { get; }
    public int SectorSize => SECTOR_SIZE;
    public string Model { get; }
    public string Serial => IEmulatorService.EMULATOR_SERIAL;
    public DeviceId NameId { get; }
    public bool IsReadOnly => false;

    public int Read(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
    {
        int count = (int)Math.Clamp(SizeInBytes - byteOffset, 0, dstBuffer.Length);
        int done = 0;
        while (done < count)
        {
            int read = RandomAccess.Read(__Handle, dstBuffer.Slice(done, count - done), byteOffset + done);
            if (read == 0)
                break;
            done += read;
        }

        return done;
    }

    public int Write(ReadOnlySpan<byte> srcBuffer, long byteOffset, CancellationToken token = default)
    {
        int count = (int)Math.Clamp(SizeInBytes - byteOffset, 0, srcBuffer.Length);
        RandomAccess.Write(__Handle, srcBuffer[..count], byteOffset);
        return count;
    }

    public bool IsDeviceAttached() => true;

    public bool Lock() => __DeviceLock.Lock();

    public void Unlock() => __DeviceLock.Unlock();

    public void Dispose() => Unlock();

    public void Close()
    {
        Unlock();
        __Handle.Dispose();
    }
}
