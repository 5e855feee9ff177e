/*
 * Wraps another stream for a device and passes reads, writes, seeks and flushes straight through,
 * while carrying the device's native handle and sector size for callers. Length falls back to zero
 * when the inner stream throws, SetLength changes nothing, and closing goes through CloseDevice.
 */
using SelmeZa.Common.Entities;
using System;
using System.IO;

namespace SelmeZa.Common.Interfaces.Devices;

public class DeviceStream : Stream
{
    private readonly Stream __Stream;

    /// <summary>
    /// The handle and sector size are stored as given and are not used by the wrapper itself.
    /// </summary>
    public IntPtr NativeHandle { get; }
    public int SectorSize { get; }

    public override bool CanRead => __Stream.CanRead;
    public override bool CanSeek => __Stream.CanSeek;
    public override bool CanWrite => __Stream.CanWrite;

    public override long Length
    {
        get
        {
            // Any exception from the inner stream yields 0, so callers see an empty length rather
            // than an error.
            try { return __Stream.Length; }
            catch { return 0; }
        }
    }

    public override long Position
    {
        get => __Stream.Position;
        set => __Stream.Position = value;
    }

    public DeviceStream(Stream stream, IntPtr nativeHandle, int sectorSize)
    {
        __Stream = stream;
        NativeHandle = nativeHandle;
        SectorSize = sectorSize;
    }

    public override void Flush()
        => __Stream.Flush();

    public override int Read(Span<byte> buffer)
        => __Stream.Read(buffer);

    public override int Read(byte[] buffer, int offset, int count)
        => __Stream.Read(buffer, offset, count);

    public override long Seek(long offset, SeekOrigin origin)
        => __Stream.Seek(offset, origin);

    /// <summary>
    /// The inner stream's length is left untouched.
    /// </summary>
    public override void SetLength(long value)
    { }

    public override void Write(ReadOnlySpan<byte> buffer)
        => __Stream.Write(buffer);

    public override void Write(byte[] buffer, int offset, int count)
        => __Stream.Write(buffer, offset, count);

    public void CloseDevice()
    {
        try
        {
            __Stream.Close();
        }
        catch (UnauthorizedAccessException)
        {
            // some devices make troubles to close the handle,
            // ignore the error and continue
        }
    }

    public void SetDeviceName(string model)
    {
        // Only a SectoredStream inner stream takes the name; other streams ignore it.
        if (__Stream is SectoredStream s)
            s.SetDeviceName(model);
    }
}
