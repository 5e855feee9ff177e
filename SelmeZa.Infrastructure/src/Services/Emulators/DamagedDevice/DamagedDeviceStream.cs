/*
 * Presents an emulated device's media as a seekable stream. Reads return bytes from an
 * LbaPatternReadable built for the device's sector size and capacity, and writes are discarded.
 * Each read or write is first clipped to the device end, then reported with its offset and clipped
 * length to the owning DamagedDeviceOperation, which may throw for a damaged range. The position
 * moves only after that check passes, so a failed access leaves the stream where it was.
 */
using SelmeZa.Common.Interfaces;
using SelmeZa.Infrastructure.Services.Emulators.Readable;

namespace SelmeZa.Infrastructure.Services.Emulators.DamagedDevice;

/// <summary>
/// A <see cref="Stream"/> that serves reads as the media's deterministic pattern and discards writes. Every access
/// is first reported to the owning <see cref="DamagedDeviceOperation"/>, which throws when it hits a damaged range.
/// </summary>
internal sealed class DamagedDeviceStream : Stream
{
    private readonly DamagedDeviceOperation __Owner;
    private readonly LbaPatternReadable __Pattern;
    private readonly long __SizeInBytes;
    private long __Position;

    public DamagedDeviceStream(DamagedDeviceOperation owner, long sizeInBytes, int sectorSize)
    {
        __Owner = owner;
        __SizeInBytes = sizeInBytes;

        __Pattern = new LbaPatternReadable(sectorSize, sizeInBytes);
    }

    public override bool CanRead => true;
    public override bool CanSeek => true;
    public override bool CanWrite => true;
    public override long Length => __SizeInBytes;

    public override long Position
    {
        get => __Position;
        set => __Position = value;
    }

    public override void Flush()
    {
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        switch (origin)
        {
            case SeekOrigin.Begin: __Position = offset; break;
            case SeekOrigin.Current: __Position = __Position + offset; break;
            // SeekOrigin.End falls to this default branch and is measured from the device size.
            default: __Position = __SizeInBytes + offset; break;
        }

        return __Position;
    }

    public override void SetLength(long value)
    {
        throw new NotSupportedException();
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        return Read(buffer.AsSpan(offset, count));
    }

    public override int Read(Span<byte> buffer)
    {
        // Example: a 1024-byte device at position 1000 with a 512-byte buffer gives 24. At or past
        // the end it gives 0, and the owner is not consulted.
        int count = CountUntilEndOfDevice(buffer.Length);
        if (count == 0)
        {
            return 0;
        }

        // The media's damaged regions throw a Win32 drive fault here.
        __Owner.OnReadAttempt(__Position, count);

        // The pattern is read at the absolute device position, not from a stream-relative cursor.
        int read = __Pattern.Read(buffer[..count], __Position);
        __Position += read;
        return read;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        Write(buffer.AsSpan(offset, count));
    }

    public override void Write(ReadOnlySpan<byte> buffer)
    {
        int count = CountUntilEndOfDevice(buffer.Length);
        if (count == 0)
        {
            return;
        }

        // The damage check is the only effect of a write: no bytes are kept, and the position
        // advances by the clipped count.
        __Owner.OnWriteAttempt(__Position, count);

        __Position += count;
    }

    private int CountUntilEndOfDevice(int count)
    {
        // Math.Max keeps a position past the end from giving a negative count. The int cast cannot
        // overflow because the result never exceeds count.
        return (int)Math.Min(count, Math.Max(0L, __SizeInBytes - __Position));
    }
}
