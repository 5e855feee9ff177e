/*
 * Reads one entry of an open zip archive through the native Minizip wrapper. The constructor opens
 * the archive's current entry for reading and takes the size and name from the short info. Read
 * copies bytes at an offset into a span, and Close releases the native entry using the same
 * archive handle.
 */
using SelmeZa.Common.Exceptions;
using SelmeZa.Infrastructure.Native;
using System.Runtime.InteropServices;

namespace SelmeZa.Infrastructure.Services.Zip.MiniZip;

internal class MinizipReadableEntry : MiniZipEntry
{
    private readonly nint __Entry;
    private readonly string __EntryName;
    public override bool IsReadOnly => true;

    /// <summary>
    /// 打开ZIP文件的当前条目进行读取操作。
    /// </summary>
    /// <param name="zipHandle">指向ZIP文件的句柄。</param>
    [DllImport("MinizipWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint OpenEntryForRead(nint zipHandle);
    /// <summary>
    /// 关闭ZIP文件中的指定条目，结束对该条目的读取操作。
    /// </summary>
    /// <param name="zipHandle">指向ZIP文件的句柄。</param>
    /// <param name="entry">要关闭的条目的句柄。</param>
    [DllImport("MinizipWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CloseEntryForRead(nint zipHandle, nint entry);
    /// <summary>
    /// 从ZIP文件的指定条目读取数据并复制到目标数据结构。
    /// </summary>
    /// <param name="entry">要读取的条目的句柄。</param>
    /// <param name="dst">用于接收数据的目标数据结构。</param>
    /// <param name="byteOffset">指定要读取的起始偏移量。</param>
    /// <param name="len">指定要读取的字节数。</param>
    /// <returns>实际读取的字节数。</returns>
    [DllImport("MinizipWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern int ReadEntry(nint entry, ref byte dst, long byteOffset, int len);

    public MinizipReadableEntry(
        nint zipHandle,
        MinizipEntryShortInfo shortInfo,
        DataSourceToZipSource internalDataSource) : base(zipHandle, internalDataSource)
    {
        // The native call opens whichever entry the archive handle currently points at, so the
        // handle has to be positioned on the entry shortInfo describes.
        __Entry = OpenEntryForRead(__ZipHandle);
        SizeInBytes = shortInfo.Size;
        __EntryName = shortInfo.FileNameString;
    }

    public override int Read(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
    {
        // The native reader writes straight into the span's first byte; any count other than the
        // full span length, including a short read at the entry's end, throws
        // ZipCorruptedException.
        int readLen = ReadEntry(__Entry, ref dstBuffer.GetPointer(), byteOffset, dstBuffer.Length);
        if (readLen != dstBuffer.Length)
        {
            throw new ZipCorruptedException("TODO: Replace me");
        }
        return readLen;
    }

    protected override void Close()
    {
        CloseEntryForRead(__ZipHandle, __Entry);
    }
}
