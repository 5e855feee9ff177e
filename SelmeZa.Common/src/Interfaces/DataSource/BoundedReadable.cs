/*
 * Wraps a readable or writable so that it reports a size limited to a window beginning at a fixed
 * byte, and shifts every offset by that start before passing the call on.
 */
using System;
using System.Threading;

namespace SelmeZa.Common.Interfaces.DataSource;

public class BoundedReadable : IReadable, IWithSize, IDisposable
{
    private readonly IReadable __Readable;
    public long SizeInBytes => __SizeInBytes;
    private readonly long __StartByte;
    private readonly long __SizeInBytes;

    public BoundedReadable(IReadable readable, long startByte, long sizeInBytes)
    {
        __StartByte = startByte;
        // The size is capped at what remains after startByte; e.g. start 100 on a 1000-byte source
        // with a requested size of 2000 gives 900.
        __SizeInBytes = Math.Min(sizeInBytes, readable.SizeInBytes - startByte);
        __Readable = readable;
    }

    public int Read(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
        => __Readable.Read(dstBuffer, byteOffset + __StartByte, token);

    /// <summary>
    /// Disposing the window also disposes the wrapped source.
    /// </summary>
    public void Dispose()
        => __Readable.Dispose();
}

public class BoundedWritable : IWritable, IDisposable, IWithSize
{
    private readonly IWritable __Writable;
    public long SizeInBytes => __SizeInBytes;
    private readonly long __StartByte;
    private readonly long __SizeInBytes;

    public BoundedWritable(IWritable writable, long startByte, long sizeInBytes)
    {
        __StartByte = startByte;
        __SizeInBytes = Math.Min(sizeInBytes, writable.SizeInBytes - startByte);
        __Writable = writable;
    }

    /// <summary>
    /// Data lands at byteOffset plus the window's start in the wrapped target.
    /// </summary>
    public int Write(ReadOnlySpan<byte> srcBuffer, long byteOffset, CancellationToken token = default)
        => __Writable.Write(srcBuffer, byteOffset + __StartByte, token);

    public void Dispose()
        => __Writable.Dispose();
}
