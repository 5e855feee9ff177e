/*
 * Writes one zip entry through the native Minizip wrapper and supplies compression as a managed
 * callback. One constructor creates a new entry named after the source file with a .raw extension.
 * The other reopens the current entry and continues its size count. Both choose parallel or serial
 * compression from the processor count. Write passes spans to the native writer and adds each
 * length to SizeInBytes. When the native side calls back, the output goes into a shared pinned
 * result buffer at least twice the input size, and a pointer to it is returned.
 */
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Domain.Entities;
using SelmeZa.Infrastructure.Native;
using System.Buffers;
using System.Runtime.InteropServices;

namespace SelmeZa.Infrastructure.Services.Zip.MiniZip;

internal class MinizipWritableEntry : MiniZipEntry, IWritable
{
    private byte[]? __ResultBuffer = null; // Big buffer for complixing.

    private readonly ArrayPool<byte> __ArrayPool = ArrayPool<byte>.Shared;

    private readonly nint __Entry;
    private readonly CompressFunction __Compress;
    /// <summary>
    /// Shared by all instances; zero means not yet computed.
    /// </summary>
    private static int __EfficientProcessorCount = 0;

    public override bool IsReadOnly => false;

    /// <summary>
    /// 创建ZIP文件中的新条目并设置其属性，包括条目名称、压缩方法和压缩函数。
    /// </summary>
    /// <param name="zipHandle">指向ZIP文件的句柄。</param>
    /// <param name="filename">新条目的文件名。</param>
    /// <param name="compression">指定条目的压缩方法。</param>
    /// <param name="compress">指定用于压缩数据的回调函数。</param>
    /// <returns>新条目的值。</returns>
    [DllImport("MinizipWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint CreateEntryForWrite(
        nint zipHandle,
        string filename,
        int compression,
        CompressFunction compress);
    /// <summary>
    /// 以写入模式打开ZIP文件中的指定条目，并设置压缩回调函数。
    /// </summary>
    /// <param name="zipHandle">指向ZIP文件的句柄。</param>
    /// <param name="compress">压缩回调函数的指针。</param>
    /// <returns>打开的条目的值。</returns>
    [DllImport("MinizipWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint OpenEntryForWrite(
        nint zipHandle,
        CompressFunction compress);
    /// <summary>
    /// 用于关闭ZIP文件的写入操作并保存更改。
    /// </summary>
    /// <param name="zipHandle">指向ZIP文件的句柄。</param>
    [DllImport("MinizipWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CloseEntryForWrite(nint zipHandle, nint entry);
    /// <summary>
    /// 向ZIP文件的指定条目写入数据。
    /// </summary>
    /// <param name="entry">要写入的条目的句柄。</param>
    /// <param name="src">要写入数据的源数据结构。</param>
    /// <param name="offset">指定要写入的起始偏移量。</param>
    /// <param name="len">指定要写入的长度。</param>
    /// <returns>实际写入的字节数。</returns>
    [DllImport("MinizipWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern int WriteEntry(
        nint entry,
        ref byte src,
        long offset,
        int len);
    /// <summary>
    /// 获取压缩或解压缩后的字节序列。
    /// </summary>
    /// <param name="buf">指向缓冲区的指针。</param>
    /// <param name="size">缓冲区的大小。</param>
    /// <param name="tempBuffer">临时缓冲区的指针。</param>
    /// <param name="tempBufferSize">临时缓冲区的大小。</param>
    /// <param name="compress">是否进行压缩操作。如果为true，则进行压缩；否则，进行解压缩操作。</param>
    [DllImport("MinizipWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint GetDeflatedBytes(
        nint buf,
        int size,
        ref byte tempBuffer,
        int tempBufferSize,
        out int outSize,
        bool compress);

    private static int EfficientProcessorCount
    {
        get
        {
            // Example: 8 logical processors give 6, 4 give 2, and 3 or fewer give 1, which selects
            // SerialCompress.
            if (__EfficientProcessorCount == 0)
            {
                int processorCount = Environment.ProcessorCount;
                if (processorCount > 3)
                    __EfficientProcessorCount = processorCount - 2;
                else
                    __EfficientProcessorCount = 1;
            }
            return __EfficientProcessorCount;
        }
    }
    public MinizipWritableEntry(
        nint zipHandle,
        CompressionMethod compression,
        DataSourceToZipSource internalDataSource)
        : base(zipHandle, internalDataSource)
    {

        string fileName = GetInternalFileName(internalDataSource.FilePath);
        // The delegate is held in a field so it stays reachable for as long as the native side
        // keeps this callback for the entry.
        __Compress = EfficientProcessorCount > 1 ? ParallelCompress : SerialCompress;
        __Entry = CreateEntryForWrite(__ZipHandle, fileName, (int)compression, __Compress);
        SizeInBytes = 0;
    }

    public MinizipWritableEntry(
        nint zipHandle,
        DataSourceToZipSource internalDataSource,
        long startSize)
        : base(zipHandle, internalDataSource)
    {
        __Compress = 
            EfficientProcessorCount > 1 ? 
            ParallelCompress : 
            SerialCompress;

        __Entry = OpenEntryForWrite(__ZipHandle, __Compress);
        // The count starts from startSize, so later writes extend the reopened entry's size
        // instead of restarting at zero.
        SizeInBytes = startSize;
    }

    private static string GetInternalFileName(string filePath)
    {
        // Example: a source path ending in disk1.vhd yields disk1.raw, and a path with no file
        // name part yields Backup.raw.
        string fileName = Path.GetFileNameWithoutExtension(filePath);
        if (string.IsNullOrEmpty(fileName))
        {
            fileName = "Backup";
        }
        fileName += ".raw";
        return fileName;
    }

    public override int Write(ReadOnlySpan<byte> dstBuffer, long byteOffset, CancellationToken token = default)
    {
        // A partial write throws IOException. SizeInBytes grows by the bytes written, independent
        // of byteOffset.
        int writedLen = WriteEntry(__Entry, ref dstBuffer.GetPointer(), byteOffset, dstBuffer.Length);
        if (writedLen != dstBuffer.Length)
        {
            throw new IOException("Error writing to zip entry");
        }
        SizeInBytes += writedLen;
        return writedLen;
    }

    protected override void Close()
    {
        CloseEntryForWrite(__ZipHandle, __Entry);
    }

    private nint ParallelCompress(nint data, int size, out int outSize, bool compress)
    {
        // Inputs below 524,288 bytes go to SerialCompress.
        if (size < (128 << 12))
        {
            return SerialCompress(data, size, out outSize, compress);
        }
        PrepareBuffer(size);

        // Example with 6 efficient processors and size 1,000,000: sliceSize 166,666,
        // tempBufferSize 333,332, chunkCount 6, remainder 4, so 7 slices in total.
        int sliceSize = size / EfficientProcessorCount;
        int tempBufferSize = sliceSize * 2;
        if (tempBufferSize == 0)
        {
            return SerialCompress(data, size, out outSize, compress);
        }
        int chunkCount = size / sliceSize;
        int remainder = size % sliceSize;
        int totalSlices = chunkCount + (remainder > 0 ? 1 : 0);

        var tasks = new Task<int>[totalSlices];
        var tempBuffers = new byte[totalSlices][];

        try
        {
            // Prepare parallel runners
            for (int i = 0; i < chunkCount; i++)
            {
                // Rented arrays may be longer than requested; only tempBufferSize is passed to
                // native code, and only chunkLen bytes are copied back.
                byte[] buffer = __ArrayPool.Rent(tempBufferSize);
                tempBuffers[i] = buffer;

                // The loop index is copied so each task captures its own slice number.
                int slice = i;
                tasks[slice] = Task.Run(() =>
                {
                    GetDeflatedBytes(
                        data + (slice * sliceSize),
                        sliceSize,
                        ref buffer.AsSpan().GetPointer(),
                        tempBufferSize, out int writedChunkLen,
                        compress);
                    return writedChunkLen;
                });
            }

            // The leftover bytes are compressed on the calling thread while the other slices run,
            // then wrapped in a completed task so the merge loop treats every slice the same way.
            if (remainder > 0)
            {
                byte[] remainderTempBuffer = __ArrayPool.Rent(tempBufferSize);
                tempBuffers[chunkCount] = remainderTempBuffer;

                GetDeflatedBytes(
                    data + (chunkCount * sliceSize),
                    remainder,
                    ref remainderTempBuffer.AsSpan().GetPointer(),
                    tempBufferSize, out int writedChunkLen,
                    compress);
                tasks[chunkCount] = Task.FromResult(writedChunkLen);
            }


            Task.WaitAll(tasks);
            outSize = tasks.Sum(t => t.Result);

            // Write it to result buffer.
            int totalLength = 0;
            // Slices are copied back in their original order, so the output is their
            // concatenation; any negative slice length returns outSize -1 and a zero pointer.
            for (int i = 0; i < totalSlices; i++)
            {
                var chunkLen = tasks[i].Result;
                if (chunkLen < 0)
                {
                    outSize = -1;
                    return nint.Zero;
                }
                var chunk = tempBuffers[i].AsSpan(0, chunkLen);
                chunk.CopyTo(__ResultBuffer.AsSpan(totalLength, chunkLen));
                totalLength += chunkLen;
            }
        }
        finally
        {
            // Each rented buffer is zeroed and returned, also when a task throws; null slots were
            // never rented.
            for (int i = 0; i < totalSlices; i++)
            {
                if (tempBuffers[i] != null)
                    __ArrayPool.Return(tempBuffers[i], clearArray: true);
            }
        }
        // The pointer stays valid because the buffer is pinned, but only until a later
        // PrepareBuffer replaces it with a larger one.
        return ((Span<byte>)__ResultBuffer!).GetNativePointer();
    }

    private nint SerialCompress(nint data, int size, out int outSize, bool compress)
    {
        // Espacio en el buffer de salida.
        // Se asigna el doble del tamaño del buffer de entrada.
        PrepareBuffer(size);

        // The result buffer is passed to native code as its temporary buffer, and the pointer the
        // native code returns is passed back to the caller.
        return GetDeflatedBytes(
            data,
            size,
            ref ((Span<byte>)__ResultBuffer!).GetPointer(),
            __ResultBuffer!.Length, out outSize,
            compress);
    }

    private void PrepareBuffer(int size)
    {
        // Example: size 1000 needs 2000 bytes; a 4096-byte buffer is reused with its first 2000
        // bytes cleared, while a 1500-byte buffer is replaced.
        int requiredSize = size * 2;
        // Reutilizar buffer si es del mismo tamaño.
        if (__ResultBuffer == null || __ResultBuffer.Length < requiredSize)
        {
            // A pinned allocation keeps the array at a fixed address, so pointers given to native
            // code do not move during garbage collection.
            __ResultBuffer = GC.AllocateArray<byte>(requiredSize, pinned: true);
        }
        else
        {
            Array.Clear(__ResultBuffer, 0, requiredSize); // Reset data.
        }
    }

    /// <summary>
    /// Cdecl matches the native imports that receive this callback.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate nint CompressFunction(nint data, int size, out int outSize, bool compress);
}
