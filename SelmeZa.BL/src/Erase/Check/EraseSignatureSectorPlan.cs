using SelmeZa.Common;

namespace SelmeZa.BL.Erase.Check;

/// <summary>
/// The sectors across the erased area where the erase signature is written
/// and checked.
/// </summary>
public sealed class EraseSignatureSectorPlan
{
    public const int DEFAULT_SECTOR_COUNT = 10;

    /// <summary>
    /// The first and the last sector that is fully inside the given area,
    /// with sectors spread across the area between them.
    /// </summary>
    /// <param name="byteOffset">Where the erased area starts on the device.</param>
    /// <param name="byteCount">The full size of the erased area.</param>
    /// <param name="sectorSize">Size of one device sector.</param>
    public EraseSignatureSectorPlan(long byteOffset, long byteCount, int sectorSize, int maxSectors = DEFAULT_SECTOR_COUNT)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(maxSectors);

        Sectors = Calculate(byteOffset, byteCount, sectorSize, maxSectors);
    }

    /// <summary>
    /// Sectors inside the erased area, from the first to the last.
    /// Empty when there is nothing to check.
    /// </summary>
    public IReadOnlyList<long> Sectors { get; }

    public bool IsEmpty => Sectors.Count == 0;
    
    private static long[] Calculate(long byteOffset, long byteCount, int sectorSize, int maxSectors)
    {
        // Nothing to check for a bad sector size, a negative start or an empty area.
        if (sectorSize <= 0 || byteOffset < 0 || byteCount <= 0) return [];

        // Int128 keeps offset plus count from overflowing near the long limit.
        var start = (Int128)byteOffset;
        var end = start + byteCount;

        // Rounds the start up so that the first sector lies wholly inside the area.
        var firstSector = (start + sectorSize - 1) / sectorSize;
        // Despite its name, this is the number of whole sectors in the area. Example: offset 1000,
        // count 10000, size 512 gives first 2 and 21 - 2 = 19.
        var lastSector = (end / sectorSize) - firstSector;
        if (lastSector <= 0) return [];

        var count = (int)Int128.Min(lastSector, maxSectors);
        // A single sector would divide by zero in the spread below.
        if (count == 1) return [(long)firstSector];

        var sectors = new long[count];
        for (var index = 0; index < count; index++)
        {
            // Spreads sectors evenly from the first to the last whole one. With the numbers above,
            // 10 sectors give 2, 4, ..., 20, and sector 20 ends at byte 10,752, inside the area's
            // end at 11,000.
            sectors[index] = (long)(firstSector + (Int128)index * (lastSector - 1) / (count - 1));
        }

        return sectors;
    }
}
