/*
 * Supplies a repeated byte pattern as a readable source of a given size for erase writes. The hex
 * pattern is expanded to one sector, and the sector is tiled into a buffer of about 2 MiB rounded
 * down to whole sectors. Read fills any destination by copying from the start of that buffer again
 * and again.
 */
using System;
using System.Linq;
using System.Threading;
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;

namespace SelmeZa.BL.Erase;

public partial class EraseSource : IReadable
{
    /// <summary>
    /// Also exposed as Block, so callers can write the pattern buffer directly.
    /// </summary>
    private readonly ReadOnlyMemory<byte> __Buffer;

    public long SizeInBytes { get; }

    public ReadOnlyMemory<byte> Block => __Buffer;

    public EraseSource(long sizeInBytes, string pattern, int sectorSize)
    {
        SizeInBytes = sizeInBytes;
        __Buffer = GetBuffer(pattern, sectorSize);
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// byteOffset is ignored, and each call restarts at the buffer's start; the result always
    /// equals the destination length.
    /// </summary>
    public int Read(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
    {
        var count = 0;
        var dstLength = dstBuffer.Length;
        while (count < dstLength)
        {
            var copy = Math.Min(__Buffer.Length, dstLength - count);
            if (count + copy > dstLength)
                copy = dstLength - count;

            var buffer = __Buffer.Span;
            buffer.Slice(0, copy).CopyTo(dstBuffer.Slice(count, copy));

            count += copy;
        }

        return count;
    }

    private byte[] GetBuffer(string pattern, int sectorSize)
    {
        var pBuffer = PrepareSector(pattern, sectorSize);
        // Rounds 2 MiB down to whole sectors: with 4096 it stays 2097152, and with 3000 it becomes
        // 699 × 3000 = 2097000.
        var pLength = 2 * 1024 * 1024 / sectorSize * sectorSize;
        var buffer = new byte[pLength];

        var offSet = 0;
        // The length is a whole number of sectors, so every copy fits exactly.
        while (offSet < buffer.Length)
        {
            pBuffer.CopyTo(buffer, offSet);
            offSet += pBuffer.Length;
        }

        return buffer;
    }
    
    private byte[] PrepareSector(string pattern, int sectorSize)
    {
        var hex = Helper.ConvertHexStringToByteArray(pattern, false).ToArray();
        var sector = new byte[sectorSize];

        for (var i = 0; i < sector.Length; i++)
        {
            // The pattern bytes cycle through the sector; a two-byte pattern alternates across all
            // of its bytes.
            sector[i] = hex[i % hex.Length];
        }
        return sector;
    }
}
