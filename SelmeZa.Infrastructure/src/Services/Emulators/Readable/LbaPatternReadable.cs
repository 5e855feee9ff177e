using System.Buffers.Binary;
using SelmeZa.Common.Interfaces.DataSource;

namespace SelmeZa.Infrastructure.Services.Emulators.Readable;

/// <summary>
/// Every sector holds its own LBA as a little-endian 64-bit number, repeated over the sector, so
/// any byte tells where it was read from.
/// </summary>
internal sealed class LbaPatternReadable : IReadable
{
    private readonly int __SectorSize;

    public LbaPatternReadable(int sectorSize, long size)
    {
        __SectorSize = sectorSize;
        SizeInBytes = size;
    }

    public long SizeInBytes { get; }

    public int Read(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
    {
        int count = (int)Math.Clamp(SizeInBytes - byteOffset, 0, dstBuffer.Length);
        Span<byte> lba = stackalloc byte[sizeof(long)];
        for (int i = 0; i < count; i++)
        {
            long position = byteOffset + i;
            long inSector = position % __SectorSize;
            if (i == 0 || inSector == 0)
                BinaryPrimitives.WriteInt64LittleEndian(lba, position / __SectorSize);
            dstBuffer[i] = lba[(int)(inSector % sizeof(long))];
        }

        return count;
    }

    public void Dispose()
    {
    }
}
