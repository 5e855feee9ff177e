using SelmeZa.Common.Interfaces.DataSource;

namespace SelmeZa.Infrastructure.Services.Emulators.Readable;

/// <summary>
/// Serves fresh random bytes on every read: two reads of one place differ.
/// </summary>
internal sealed class RandomPatternReadable : IReadable
{
    public RandomPatternReadable(long size)
    {
        SizeInBytes = size;
    }

    public long SizeInBytes { get; }

    public int Read(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
    {
        int count = (int)Math.Clamp(SizeInBytes - byteOffset, 0, dstBuffer.Length);
        Random.Shared.NextBytes(dstBuffer[..count]);
        return count;
    }

    public void Dispose()
    {
    }
}
