using SelmeZa.Common.Interfaces.DataSource;

namespace SelmeZa.Infrastructure.Services.Emulators.Readable;

/// <summary>
/// A read-write drive held in one array; it starts zeroed and keeps what is written for the life
/// of the instance.
/// </summary>
internal sealed class MemoryEmulatedDataSource : IReadable, IWritable
{
    private readonly byte[] __Data;

    public MemoryEmulatedDataSource(int size, int sectorSize)
    {
        // The sector size does not matter to a byte array; any offset can be read or written.
        __Data = new byte[size];
    }

    public long SizeInBytes => __Data.Length;

    public int Read(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
    {
        int count = (int)Math.Clamp(SizeInBytes - byteOffset, 0, dstBuffer.Length);
        if (count > 0)
            __Data.AsSpan((int)byteOffset, count).CopyTo(dstBuffer);
        return count;
    }

    public int Write(ReadOnlySpan<byte> srcBuffer, long byteOffset, CancellationToken token = default)
    {
        int count = (int)Math.Clamp(SizeInBytes - byteOffset, 0, srcBuffer.Length);
        if (count > 0)
            srcBuffer[..count].CopyTo(__Data.AsSpan((int)byteOffset, count));
        return count;
    }

    public void Dispose()
    {
    }
}
