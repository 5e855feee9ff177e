using System.Runtime.InteropServices;

namespace SelmeZa.Infrastructure.Native;

/// <summary>
/// Windows SDK structures (winioctl.h) exchanged with DeviceIoControl.
/// </summary>
public static class Structs
{
    [StructLayout(LayoutKind.Sequential)]
    public struct STORAGE_DEVICE_NUMBER
    {
        public uint DeviceType;
        public int DeviceNumber;
        public int PartitionNumber;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DISK_GEOMETRY
    {
        public long Cylinders;
        public int MediaType;
        public uint TracksPerCylinder;
        public uint SectorsPerTrack;
        public uint BytesPerSector;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DISK_GEOMETRY_EX
    {
        public DISK_GEOMETRY Geometry;
        public long DiskSize;
        /// <summary>
        /// This is the first byte of a variable-length tail. More data follows only if the output
        /// buffer passed is larger than this struct.
        /// </summary>
        public byte Data;
    }

    public enum STORAGE_PROPERTY_ID
    {
        /// <summary>
        /// These values go to the driver as they are, so they keep the SDK numbering, including the
        /// jump to 49.
        /// </summary>
        StorageDeviceProperty = 0,
        StorageAdapterProperty = 1,
        StorageDeviceIdProperty = 2,
        StorageDeviceUniqueIdProperty = 3,
        StorageDeviceWriteCacheProperty = 4,
        StorageMiniportProperty = 5,
        StorageAccessAlignmentProperty = 6,
        StorageDeviceSeekPenaltyProperty = 7,
        StorageDeviceTrimProperty = 8,
        StorageAdapterProtocolSpecificProperty = 49,
        StorageDeviceProtocolSpecificProperty = 50,
    }

    public enum STORAGE_QUERY_TYPE
    {
        PropertyStandardQuery = 0,
        PropertyExistsQuery = 1,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct STORAGE_PROPERTY_QUERY
    {
        public STORAGE_PROPERTY_ID PropertyId;
        public STORAGE_QUERY_TYPE QueryType;
        /// <summary>
        /// This is a one-byte placeholder. With padding, the struct is 12 bytes, and sizeof gives
        /// the size to send.
        /// </summary>
        public byte AdditionalParameters;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct STORAGE_ACCESS_ALIGNMENT_DESCRIPTOR
    {
        public uint Version;
        public uint Size;
        public uint BytesPerCacheLine;
        public uint BytesOffsetForCacheAlignment;
        public uint BytesPerLogicalSector;
        public uint BytesPerPhysicalSector;
        public uint BytesOffsetForSectorAlignment;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct GET_DISK_ATTRIBUTES
    {
        public uint Version;
        public uint Reserved1;
        public ulong Attributes;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SET_DISK_ATTRIBUTES
    {
        public uint Version;
        /// <summary>
        /// U1 keeps Persist at one byte. Together with the three reserved bytes, this puts
        /// Attributes at offset 8.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool Persist;
        public byte Reserved1A;
        public byte Reserved1B;
        public byte Reserved1C;
        public ulong Attributes;
        public ulong AttributesMask;
        /// <summary>
        /// The managed array makes this struct non-blittable. It goes through the ref overload of
        /// DeviceIoControl, not the unmanaged generic one.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public uint[] Reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DISK_EXTENT
    {
        /// <summary>
        /// Sequential layout pads after DiskNumber, so StartingOffset sits at offset 8.
        /// </summary>
        public uint DiskNumber;
        public long StartingOffset;
        public long ExtentLength;
    }

    public enum PARTITION_STYLE : uint
    {
        PARTITION_STYLE_MBR = 0,
        PARTITION_STYLE_GPT = 1,
        PARTITION_STYLE_RAW = 2,
    }
}
