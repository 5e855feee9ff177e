/*
 * Describes a partition or a stretch of unallocated space on a device. The constructor clamps free
 * space to the total. NotAllocated builds a gap entry with an empty letter and file system, where
 * free and total both equal the length.
 */
using SelmeZa.Domain.Entities.ApiModels;

namespace SelmeZa.Domain.Entities;

/// <summary>
/// Information about a partition on a storage device.
/// </summary>
public sealed record PartitionInfo
{
    public string Letter { get; init; }

    public string FileSystem { get; init; }

    public ulong StartOffset { get; init; }

    public ulong FreeSpace { get; init; }

    public ulong TotalSpace { get; set; }

    public string Volume { get; init; }

    public PartitionType PartitionType { get; init; }

    public bool IsUnallocatedSpace => PartitionType == PartitionType.NotAllocated;

    public PartitionInfo(
        string letter,
        string fileSystem,
        ulong startOffset,
        ulong freeSpace,
        ulong totalSpace,
        string volume,
        PartitionType partitionType)
    {
        Letter = letter;
        FileSystem = fileSystem;
        StartOffset = startOffset;
        // Example: free 120 with total 100 stores 100; the clamp runs only here, not when
        // TotalSpace is set later.
        FreeSpace = freeSpace > totalSpace ? totalSpace : freeSpace;
        TotalSpace = totalSpace;
        Volume = volume;
        PartitionType = partitionType;
    }

    public static PartitionInfo NotAllocated(ulong startOffset, ulong length, string name) =>
        new(string.Empty, string.Empty, startOffset, length, length, name, PartitionType.NotAllocated);

    /// <summary>
    /// Hashes only letter, file system, offset and volume, so changing TotalSpace leaves the hash
    /// unchanged.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Letter, FileSystem, StartOffset, Volume);
}
