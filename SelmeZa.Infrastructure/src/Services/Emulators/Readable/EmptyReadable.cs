/*
 * A fixed-size source whose reads zero-fill the caller's buffer up to the end of the drive and
 * leave the rest of the buffer untouched.
 */
using SelmeZa.Common.Interfaces.DataSource;

namespace SelmeZa.Infrastructure.Services.Emulators.Readable;

/// <summary>
/// A drive that reads as zeros.
/// </summary>
internal sealed class EmptyReadable : IReadable
{
    public EmptyReadable(long size)
    {
        SizeInBytes = size;
    }

    public long SizeInBytes { get; }

    public int Read(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
    {
        // At or past the end, count is 0, so nothing is cleared and 0 is returned.
        int count = (int)Math.Clamp(SizeInBytes - byteOffset, 0, dstBuffer.Length);
        dstBuffer[..count].Clear();
        return count;
    }

    public void Dispose()
    {
    }
}
