/*
 * Wraps a stream as an IFile with positional access: Read and Write each seek to the given offset
 * first, Write flushes on every call and tracks the furthest byte written, and Dispose trims a
 * writable stream to that length, closes it, and runs the delete delegate when the stream ended up
 * empty.
 */
using System.Buffers;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Interfaces.DataSource;

namespace SelmeZa.Infrastructure.Services.Devices;

public class File : IFile
{
    bool __IsDisposed;
    readonly Action __DeleteDelegate;
    readonly Stream __FileStream;
    readonly FileInfo __FileInfo;
    /// <summary>
    /// Furthest end offset written, seeded with the stream's length in the constructor; opening a
    /// 4096-byte stream and writing 512 bytes at 8192 raises it to 8704.
    /// </summary>
    long __RealWritten = -1;
    /// <summary>
    /// Zero when the stream doesn't implement IWithSectorSize.
    /// </summary>
    readonly int __SectorSize;

    /// <summary>
    /// Once disposed the stream is gone, so the size comes from the file at NameId's path instead.
    /// </summary>
    public long SizeInBytes => __IsDisposed
        ? __FileInfo.Length
        : __FileStream.Length;

    public FileId NameId { get; }

    public bool IsReadOnly => !__FileStream.CanWrite;

    public int SectorSize => __SectorSize;


    public File(Stream fileStream, FileId fileId, Action deleteDelegate)
    {
        try
        {
            __FileStream = fileStream;
            if (fileStream is IWithSectorSize sectorSizeAware)
            {
                __SectorSize = sectorSizeAware.SectorSize;
            }
            else
            {
                __SectorSize = 0;
            }

            __FileInfo = new FileInfo(fileId.Path);
            NameId = fileId;
            __DeleteDelegate = deleteDelegate;
            __RealWritten = fileStream.Length;
        }
        catch
        {
            fileStream.Dispose();
            throw;
        }
    }

    public int Read(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
    {
        // Clamps the read to the end of the data: size 1000, offset 900 and a 512-byte buffer read
        // 100 bytes; an offset at or past the end reads 0.
        var toRead = (int)(dstBuffer.Length + byteOffset > SizeInBytes
            ? Math.Max(0, SizeInBytes - byteOffset)
            : dstBuffer.Length);
        dstBuffer = dstBuffer[..toRead];

        __FileStream.Seek(byteOffset, SeekOrigin.Begin);
        var readed = __FileStream.Read(dstBuffer);
        // A short read is an error here rather than a smaller returned count.
        if (readed != toRead)
        {
            throw new IOException("Can't read all bytes to file");
        }

        return readed;
    }

    public int Write(ReadOnlySpan<byte> srcBuffer, long byteOffset, CancellationToken token = default)
    {
        if (IsReadOnly)
        {
            throw new ReadOnlyException("");
        }

        __FileStream.Seek(byteOffset, SeekOrigin.Begin);

        __FileStream.Write(srcBuffer);
        __FileStream.Flush();
        if (byteOffset + srcBuffer.Length > __RealWritten)
        {
            __RealWritten = byteOffset + srcBuffer.Length;
        }

        return srcBuffer.Length;
    }

    public void Dispose()
    {
        if (__IsDisposed)
        {
            return;
        }

        __IsDisposed = true;

        try
        {
            if (__FileStream.CanWrite)
            {
                if (__RealWritten > 0)
                {
                    __FileStream.SetLength(__RealWritten);
                }

                __FileStream.Flush();
            }

            var size = __FileStream.Length;
            // Read the length before Dispose: some Stream implementations
            // (e.g. FileStream) throw from Length once disposed.

            __FileStream.Dispose();

            // Nothing was kept, so the delete delegate removes the file; any failure in this
            // sequence is swallowed.
            if (size == 0)
            {
                __DeleteDelegate();
            }
        }
        catch
        {
            // ignored
        }
    }
}
