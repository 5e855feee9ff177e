/*
 * Reads of this fixed-size emulated drive are served by tiling one byte pattern from offset zero.
 * Each pass copies a whole run of the pattern, not one byte at a time.
 */
using SelmeZa.Common.Interfaces.DataSource;

namespace SelmeZa.Infrastructure.Services.Emulators.Readable;

/// <summary>
/// Repeats one buffer over the whole size: the byte at offset p is pattern[p % pattern.Length].
/// </summary>
internal sealed class BufferedReadable : IReadable
{
    private readonly byte[] __Pattern;

    public BufferedReadable(long size, byte[] pattern)
    {
        SizeInBytes = size;
        __Pattern = pattern;
    }

    public long SizeInBytes { get; }

    public int Read(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
    {
        int count = (int)Math.Clamp(SizeInBytes - byteOffset, 0, dstBuffer.Length);
        int done = 0;
        while (done < count)
        {
            // Example: with a 4-byte pattern, byteOffset 6 and count 5, the first pass has start 2
            // and chunk 2, and the second has start 0 and chunk 3.
            int start = (int)((byteOffset + done) % __Pattern.Length);
            int chunk = Math.Min(count - done, __Pattern.Length - start);
            __Pattern.AsSpan(start, chunk).CopyTo(dstBuffer.Slice(done, chunk));
            done += chunk;
        }

        return count;
    }

    public void Dispose()
    {
    }
}
