using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.ApiModels;

namespace SelmeZa.Infrastructure.Native.Storage;

/// <summary>
/// Reads a disk's partition layout (IOCTL_DISK_GET_DRIVE_LAYOUT_EX) and resolves
/// each partition to its volume, if any.
/// </summary>
internal static class WinDiskLayout
{
    // http://learn.microsoft.com/en-us/windows/win32/api/winioctl/ni-winioctl-ioctl_disk_get_drive_layout_ex
    private const int LayoutBufferSize = 64 * 1024;
    // DRIVE_LAYOUT_INFORMATION_EX: PartitionStyle is a DWORD (MBR/GPT/RAW),
    // PartitionCount a DWORD, and PartitionEntry[] is 8-byte aligned at 48.
    private const int PartitionCountOffset = 4;
    /// <summary>
    /// Entries start at 48 because the header holds the style, the count, and a 40-byte MBR/GPT
    /// union before the 8-byte-aligned entry array.
    /// </summary>
    private const int PartitionEntriesOffset = 48;
    // PARTITION_INFORMATION_EX: PartitionStyle@0, StartingOffset@8,
    // PartitionLength@16, PartitionNumber@24, MBR type@32 or GPT GUID@32.
    private const int PartitionEntryLength = 144;
    private const int StartingOffsetOffset = 8;
    private const int PartitionLengthOffset = 16;
    private const int PartitionNumberOffset = 24;
    private const int MbrTypeOffset = 32;
    private const int GptTypeOffset = 32;

    // VOLUME_DISK_EXTENTS (winioctl): NumberOfDiskExtents followed by 4 bytes of
    // padding; DISK_EXTENT { DiskNumber, Pad, StartingOffset, ExtentLength }.
    private const int ExtentsOffset = 8;
    private const int ExtentLength = 24;
    private const int ExtentsBufferSize = 4096;
    private const int MaxPath = 261;

    /// <summary>
    /// MBR extended-partition container types; entries of these types are skipped so only the
    /// logical partitions inside them appear.
    /// </summary>
    private static readonly HashSet<byte> ExtendedMbrTypes = [0x05, 0x0F, 0x85];

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr FindFirstVolumeW(StringBuilder volumeName, uint bufferLength);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool FindNextVolumeW(IntPtr findVolume, StringBuilder volumeName, uint bufferLength);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool FindVolumeClose(IntPtr findVolume);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool GetVolumePathNamesForVolumeNameW(
        string volumeName, char[] volumePathNames, uint bufferLength, out uint returnLength);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool GetVolumeInformationW(
        string rootPathName, StringBuilder volumeName, uint volumeNameSize,
        out uint serialNumber, out uint maximumComponentLength, out uint fileSystemFlags,
        StringBuilder fileSystemName, uint fileSystemNameSize);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool GetDiskFreeSpaceExW(
        string directoryName, out ulong freeBytesAvailable, out ulong totalNumberOfBytes,
        out ulong totalNumberOfFreeBytes);

    /// <summary>
    /// All partitions on the disk, with their volume (drive letter, label, free
    /// space) resolved when the partition is mounted. Unmounted or letter-less
    /// partitions come back with an empty letter and zero free space.
    /// </summary>
    public static IReadOnlyList<PartInfo> GetPartitions(IntPtr diskHandle, int diskNumber)
    {
        // A failed IOCTL or a reply shorter than the header gives an empty list rather than an
        // error.
        if (ReadLayout(diskHandle) is not { } layout)
            return Array.Empty<PartInfo>();

        // Volumes are keyed by extent start, so a partition matches its volume through the offset,
        // not through the partition number.
        var volumes = GetVolumes(diskNumber); // partition start offset → volume path
        var partitions = new List<PartInfo>();
        var style = (Structs.PARTITION_STYLE)BitConverter.ToUInt32(layout, 0);
        var count = BitConverter.ToUInt32(layout, PartitionCountOffset);

        for (var i = 0; i < count; i++)
        {
            var entry = PartitionEntriesOffset + i * PartitionEntryLength;
            // A count larger than the returned bytes can hold stops the loop here instead of
            // reading past the buffer.
            if (entry + PartitionEntryLength > layout.Length) break;

            var offset = BitConverter.ToInt64(layout, entry + StartingOffsetOffset);
            var length = BitConverter.ToInt64(layout, entry + PartitionLengthOffset);
            var mbrType = layout[entry + MbrTypeOffset];
            // Zero-length entries are kept in the table as unused slots, so they are skipped
            // rather than reported.
            if (length <= 0) continue; // empty slot
            // On MBR, type 0 marks an unused slot and the extended types only contain logical
            // partitions, which have their own entries, so neither is reported.
            if (style == Structs.PARTITION_STYLE.PARTITION_STYLE_MBR
                && (mbrType == 0 || ExtendedMbrTypes.Contains(mbrType))) continue; // unused or container entry

            // The type field sits at offset 32 in both styles: GPT reads a 16-byte GUID there and
            // MBR reads a single byte.
            var type = style == Structs.PARTITION_STYLE.PARTITION_STYLE_GPT
                ? ToPartitionType(new Guid(layout.AsSpan(entry + GptTypeOffset, 16)))
                : ToPartitionType(mbrType);
            // A partition counts as mounted only when a volume extent starts at exactly its
            // starting offset and that volume has a drive letter; otherwise it is reported with
            // empty strings and zero free space.
            partitions.Add(volumes.TryGetValue(offset, out var volume) && GetDriveLetter(volume) is { } letter
                ? DescribeVolume(letter, (ulong)offset, (ulong)length, type)
                : new PartInfo(string.Empty, string.Empty, (ulong)offset, 0uL, (ulong)length, string.Empty, type));
        }
        return partitions;
    }

    /// <summary>
    /// Partition number and byte offset of the disk's first "basic data"
    /// partition, or null for RAW/empty layouts. The physical drive handle is
    /// borrowed (not disposed here); the IOCTL works on any disk handle.
    /// </summary>
    public static (int Number, long StartingOffset)? FindBasicDataPartition(IntPtr diskHandle) =>
        ReadLayout(diskHandle) is { } layout ? ParseBasicDataPartition(layout) : null;

    /// <summary>Pure parsing of a drive-layout IOCTL buffer.</summary>
    public static (int Number, long StartingOffset)? ParseBasicDataPartition(byte[] layout)
    {
        // A buffer too short for the header cannot hold any entry.
        if (layout.Length < PartitionEntriesOffset) return null;
        // Only GPT layouts carry a basic-data type GUID; MBR and RAW give null.
        if ((Structs.PARTITION_STYLE)BitConverter.ToUInt32(layout, 0) != Structs.PARTITION_STYLE.PARTITION_STYLE_GPT) return null;

        var count = BitConverter.ToUInt32(layout, PartitionCountOffset);
        Guid basicData = Constants.BasicDataPartitionGuid;
        for (var i = 0; i < count; i++)
        {
            var entry = PartitionEntriesOffset + i * PartitionEntryLength;
            if (entry + PartitionEntryLength > layout.Length) break;
            if (new Guid(layout.AsSpan(entry + GptTypeOffset, 16)) != basicData) continue;
            // The first matching entry wins, in table order; later basic-data partitions are
            // ignored.
            return ((int)BitConverter.ToUInt32(layout, entry + PartitionNumberOffset),
                    BitConverter.ToInt64(layout, entry + StartingOffsetOffset));
        }
        return null;
    }

    /// <summary>
    /// Volume path (\\?\Volume{guid}\) hosting the given partition, or null when
    /// the partition is unmounted. Identified through its physical extent on the
    /// disk, which never depends on the (settable) partition GUID.
    /// </summary>
    public static string? FindVolume(int diskNumber, long partitionStart) =>
        GetVolumes(diskNumber).GetValueOrDefault(partitionStart);

    /// <summary>Filesystem name of a volume, or null when unavailable.</summary>
    public static string? GetFileSystem(string volume)
    {
        var name = new StringBuilder(MaxPath);
        return GetVolumeInformationW(volume, null, 0, out _, out _, out _, name, MaxPath) ? name.ToString() : null;
    }

    private static byte[]? ReadLayout(IntPtr diskHandle)
    {
        var buffer = Marshal.AllocHGlobal(LayoutBufferSize);
        try
        {
            uint returned = 0;
            // Replies shorter than the header are treated as failure so callers can always read
            // the style and count.
            if (!WinApi.DeviceIoControl(diskHandle, Constants.IOCTL_DISK_GET_DRIVE_LAYOUT_EX,
                IntPtr.Zero, 0, buffer, LayoutBufferSize, ref returned, IntPtr.Zero) || returned < PartitionEntriesOffset)
                return null;

            // Only the bytes the driver returned are copied, so layout.Length bounds every later
            // entry read.
            var layout = new byte[(int)returned];
            Marshal.Copy(buffer, layout, 0, layout.Length);
            return layout;
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    /// <summary>Starting byte offset on the disk of each volume extent → volume path.</summary>
    private static Dictionary<long, string> GetVolumes(int diskNumber)
    {
        var volumes = new Dictionary<long, string>();
        var buffer = new StringBuilder(MaxPath);
        var find = FindFirstVolumeW(buffer, MaxPath);
        // No volumes, or a failed enumeration, gives an empty map, so every partition then reads
        // as unmounted.
        if (find == IntPtr.Zero || find == Constants.INVALID_HANDLE_VALUE) return volumes;
        try
        {
            do
            {
                var volume = buffer.ToString();
                // A volume spanning several disks contributes only its extents on this disk; a
                // later volume with the same start overwrites an earlier one.
                foreach (var start in GetExtentStarts(volume, diskNumber))
                    volumes[start] = volume;
            }
            while (FindNextVolumeW(find, buffer, MaxPath));
            return volumes;
        }
        finally
        {
            FindVolumeClose(find);
        }
    }

    /// <summary>Starting offsets on the disk of every extent that belongs to the volume.</summary>
    private static IEnumerable<long> GetExtentStarts(string volume, int diskNumber)
    {
        // FindFirstVolumeW names end in a backslash; it is trimmed so the volume device itself is
        // opened instead of its root directory. Access 0 is enough for the query IOCTL.
        var handle = WinApi.CreateFile(volume.TrimEnd('\\'), 0, Constants.FILE_SHARE_READ | Constants.FILE_SHARE_WRITE,
            IntPtr.Zero, Constants.OPEN_EXISTING, 0, IntPtr.Zero);
        if (handle == IntPtr.Zero || handle == Constants.INVALID_HANDLE_VALUE) return [];

        var buffer = Marshal.AllocHGlobal(ExtentsBufferSize);
        try
        {
            uint returned = 0;
            if (!WinApi.DeviceIoControl(handle, Constants.IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS,
                IntPtr.Zero, 0, buffer, ExtentsBufferSize, ref returned, IntPtr.Zero))
                return [];

            var extents = Marshal.ReadInt32(buffer);
            var starts = new List<long>();
            // The loop stops at the reported count or at the last whole extent inside the returned
            // bytes, whichever comes first. For example, 56 returned bytes allow (56 - 8) / 24 = 2
            // extents.
            for (var i = 0; i < extents && ExtentsOffset + (i + 1) * ExtentLength <= returned; i++)
            {
                var extent = buffer + ExtentsOffset + i * ExtentLength;
                if (Marshal.ReadInt32(extent) == diskNumber)
                    starts.Add(Marshal.ReadInt64(extent + 8));
            }
            return starts;
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
            WinApi.SafeCloseHandle(handle);
        }
    }

    private static string? GetDriveLetter(string volume)
    {
        // The call returns a list of paths separated by NULs, so the buffer is sized for several
        // paths.
        var names = new char[MaxPath * 4];
        if (!GetVolumePathNamesForVolumeNameW(volume, names, (uint)names.Length, out _)) return null;

        // A drive-letter root is exactly three characters such as "C:\"; folder mount points are
        // skipped, and only "C:" is kept.
        var path = new string(names).Split('\0').FirstOrDefault(it => it.Length == 3 && it[1] == ':');
        return path?[..2];
    }

    private static PartInfo DescribeVolume(string letter, ulong start, ulong length, PartitionType type)
    {
        var root = letter + "\\";
        var label = new StringBuilder(MaxPath);
        var fileSystem = new StringBuilder(MaxPath);
        var hasInfo = GetVolumeInformationW(root, label, MaxPath, out _, out _, out _, fileSystem, MaxPath);
        // Free space is the total free bytes on the volume, not the quota for the caller. If
        // either call fails, its fields fall back to empty or zero.
        var hasSpace = GetDiskFreeSpaceExW(root, out _, out _, out var freeSpace);

        return new PartInfo(letter, hasInfo ? fileSystem.ToString() : string.Empty, start,
            hasSpace ? freeSpace : 0uL, length, hasInfo ? label.ToString() : string.Empty, type);
    }

    /// <summary>GPT partition type GUID → the app's partition type, for backup-chain validation.</summary>
    private static PartitionType ToPartitionType(Guid gptType)
    {
        if (gptType == Constants.RecoveryPartitionGuid) return PartitionType.Recovery;
        if (gptType == Constants.EfiSystemPartitionGuid) return PartitionType.EFI;
        if (gptType == Constants.BasicDataPartitionGuid) return PartitionType.BasicData;
        // GUIDs outside the four known types map to Unknown.
        return gptType == Constants.MsrPartitionGuid ? PartitionType.MicrosoftReserved : PartitionType.Unknown;
    }

    /// <summary>MBR partition type byte → the app's partition type, for backup-chain validation.</summary>
    private static PartitionType ToPartitionType(byte mbrType) => mbrType switch
    {
        0x27 => PartitionType.Recovery,
        0xEF => PartitionType.EFI,
        0x06 or 0x07 or 0x0B or 0x0C => PartitionType.BasicData,
        _ => PartitionType.Unknown
    };
}
