/*
 * Reads NVMe identify data, log pages and feature values by building a STORAGE_PROPERTY_QUERY
 * buffer in TryQuery and sending IOCTL_STORAGE_QUERY_PROPERTY over a no-access query handle.
 * Overloads taking a drive number open that handle and dispose it before returning; overloads
 * taking a handle leave it to the caller. The vendor Identify path instead opens a read-write
 * handle and sends Identify as an admin command, and ToRawIdentifyData brings any identify answer
 * to a full page.
 */
using System.Runtime.InteropServices;

namespace SelmeZa.Infrastructure.Native.NVMe;

/// <summary>
/// NVMe identify, log page and feature reads through IOCTL_STORAGE_QUERY_PROPERTY with the NVMe
/// protocol-specific properties, which the in-box driver answers outside WinPE too.
/// </summary>
internal static class WinNVMe
{
    /// <summary>
    /// Also the data length the feature overload asks for.
    /// </summary>
    private const int IDENTIFY_SIZE = 4096;
    private const int LOG_SIZE = 512;

    /// <summary>
    /// Values of the Windows ProtocolTypeNvme and NVMeDataType enumerations.
    /// </summary>
    private const uint PROTOCOL_TYPE_NVME = 3;
    private const uint NVME_DATA_TYPE_IDENTIFY = 1;
    private const uint NVME_DATA_TYPE_LOG_PAGE = 2;
    private const uint NVME_DATA_TYPE_FEATURE = 3;

    private const byte LOG_HEALTH_INFO = 0x02;
    private const byte LOG_SANITIZE_STATUS = 0x81;

    // STORAGE_PROPERTY_QUERY: PropertyId, QueryType, then STORAGE_PROTOCOL_SPECIFIC_DATA
    private const int QUERY_HEADER = 8;
    // STORAGE_PROTOCOL_SPECIFIC_DATA: ten DWORDs
    private const int SPECIFIC_DATA_LENGTH = 40;
    // STORAGE_PROTOCOL_DATA_DESCRIPTOR: Version, Size, then STORAGE_PROTOCOL_SPECIFIC_DATA
    private const int DESCRIPTOR_HEADER = 8;
    /// <summary>
    /// Offset of FixedProtocolReturnData, the seventh dword of STORAGE_PROTOCOL_SPECIFIC_DATA,
    /// which holds completion dword 0.
    /// </summary>
    private const int FIXED_RETURN_DATA = 24;

    public static bool TryGetIdentifyController(int physicalDriveId, out byte[] identify)
    {
        // If the open fails, IsOpen is false and TryQuery returns false without sending anything.
        using var handle = DriveIoHandle.OpenForQuery(physicalDriveId);
        return TryGetIdentifyController(handle, out identify);
    }

    /// <summary>
    /// Identify Controller goes to the adapter property; namespace identify and the log pages go to
    /// the device property.
    /// </summary>
    public static bool TryGetIdentifyController(DriveIoHandle handle, out byte[] identify)
        => TryQuery(handle, Structs.STORAGE_PROPERTY_ID.StorageAdapterProtocolSpecificProperty, NVME_DATA_TYPE_IDENTIFY,
            NvmeIdentifyCommand.CNS_CONTROLLER, 0, IDENTIFY_SIZE, out identify, out _);

    public static bool TryGetIdentifyNamespace(int physicalDriveId, uint namespaceId, out byte[] identify)
    {
        using var handle = DriveIoHandle.OpenForQuery(physicalDriveId);
        return TryGetIdentifyNamespace(handle, namespaceId, out identify);
    }

    /// <summary>
    /// The namespace id travels as RequestSubValue.
    /// </summary>
    public static bool TryGetIdentifyNamespace(DriveIoHandle handle, uint namespaceId, out byte[] identify)
        => TryQuery(handle, Structs.STORAGE_PROPERTY_ID.StorageDeviceProtocolSpecificProperty, NVME_DATA_TYPE_IDENTIFY,
            NvmeIdentifyCommand.CNS_NAMESPACE, namespaceId, IDENTIFY_SIZE, out identify, out _);

    /// <summary>SMART / Health Information log (02h), 512 bytes.</summary>
    public static bool TryGetSmartLog(int physicalDriveId, out byte[] log)
    {
        using var handle = DriveIoHandle.OpenForQuery(physicalDriveId);
        return TryQuery(handle, Structs.STORAGE_PROPERTY_ID.StorageDeviceProtocolSpecificProperty, NVME_DATA_TYPE_LOG_PAGE,
            LOG_HEALTH_INFO, 0, LOG_SIZE, out log, out _);
    }

    /// <summary>Sanitize Status log (81h), 512 bytes.</summary>
    public static bool TryGetSanitizeStatusLog(DriveIoHandle handle, out byte[] log)
        => TryQuery(handle, Structs.STORAGE_PROPERTY_ID.StorageDeviceProtocolSpecificProperty, NVME_DATA_TYPE_LOG_PAGE,
            LOG_SANITIZE_STATUS, 0, LOG_SIZE, out log, out _);

    /// <summary>The current value of a feature (completion dword 0).</summary>
    public static bool TryGetFeature(int physicalDriveId, int featureId, out uint currentValue)
        => TryGetFeature(physicalDriveId, featureId, out currentValue, out _, 0);

    /// <summary>The current value of a feature and the data structure it returns.</summary>
    public static bool TryGetFeature(int physicalDriveId, int featureId, out uint currentValue, out byte[] data)
        => TryGetFeature(physicalDriveId, featureId, out currentValue, out data, IDENTIFY_SIZE);

    /// <summary>
    /// With length 0 no data is copied and data comes back empty; only the fixed return value is
    /// filled.
    /// </summary>
    private static bool TryGetFeature(int physicalDriveId, int featureId, out uint currentValue, out byte[] data, int length)
    {
        using var handle = DriveIoHandle.OpenForQuery(physicalDriveId);
        return TryQuery(handle, Structs.STORAGE_PROPERTY_ID.StorageDeviceProtocolSpecificProperty, NVME_DATA_TYPE_FEATURE,
            (uint)featureId, 0, length, out data, out currentValue);
    }

    /// <summary>
    /// Identify Controller sent as an admin command over a command handle, for drivers that do
    /// not answer the protocol-specific property query.
    /// </summary>
    public static bool TryGetVendorIdentifyController(int physicalDriveId, out byte[] identify)
    {
        // The reply must pass both the command and IsAnswered, so a bridge that returns nothing or
        // zeros counts as a failure.
        identify = new byte[IDENTIFY_SIZE];
        using var handle = DriveIoHandle.Open(physicalDriveId);
        if (WinNvmeAdminCommand.Send(handle, NvmeIdentifyCommand.OPCODE, 0, NvmeIdentifyCommand.CNS_CONTROLLER, 0,
                Constants.NVME_COMMAND_TIMEOUT_SECONDS, identify, out _) && NvmeIdentifyCommand.IsAnswered(identify))
            return true;
        // Every failure hands back null rather than the partly filled buffer.
        identify = null;
        return false;
    }

    /// <summary>
    /// Identify data as a full 4096-byte page; a shorter bridge answer is padded with zeros.
    /// </summary>
    public static byte[] ToRawIdentifyData(byte[] identify)
    {
        // A 512-byte answer gets 3584 zero bytes after it; anything past 4096 is cut off.
        var raw = new byte[IDENTIFY_SIZE];
        identify.AsSpan(0, Math.Min(identify.Length, IDENTIFY_SIZE)).CopyTo(raw);
        return raw;
    }

    private static unsafe bool TryQuery(DriveIoHandle handle, Structs.STORAGE_PROPERTY_ID propertyId, uint dataType, uint requestValue,
        uint requestSubValue, int length, out byte[] data, out uint fixedReturnData)
    {
        // Set first so every early return leaves null data and a zero value.
        data = null;
        fixedReturnData = 0;
        if (!handle.IsOpen)
            return false;

        // One buffer serves as input and output: 8 + 40 + length bytes, 4144 for an identify.
        var buffer = new byte[QUERY_HEADER + SPECIFIC_DATA_LENGTH + length];
        var span = buffer.AsSpan();
        Write(span, 0, (uint)propertyId);
        Write(span, 4, (uint)Structs.STORAGE_QUERY_TYPE.PropertyStandardQuery);
        var specific = span[QUERY_HEADER..];
        Write(specific, 0, PROTOCOL_TYPE_NVME);
        Write(specific, 4, dataType);
        Write(specific, 8, requestValue);
        Write(specific, 12, requestSubValue);
        // DataOffset counts from the start of the specific-data structure, so 40 places the
        // payload right after it.
        Write(specific, 16, SPECIFIC_DATA_LENGTH);
        Write(specific, 20, (uint)length);

        uint returned = 0;
        bool answered;
        // The buffer is pinned only for the duration of the call.
        fixed (byte* pointer = buffer)
        {
            answered = WinApi.DeviceIoControl(handle.Value, Constants.IOCTL_STORAGE_QUERY_PROPERTY,
                (IntPtr)pointer, (uint)buffer.Length, (IntPtr)pointer, (uint)buffer.Length, ref returned, IntPtr.Zero);
        }
        if (!answered)
            return false;

        // The answer is a STORAGE_PROTOCOL_DATA_DESCRIPTOR over the same buffer.
        var returnedSpecific = span[DESCRIPTOR_HEADER..];
        // The driver rewrites the offset and size in the returned descriptor, so they are read
        // back rather than assumed.
        uint offset = BitConverter.ToUInt32(returnedSpecific[16..]);
        uint size = BitConverter.ToUInt32(returnedSpecific[20..]);
        fixedReturnData = BitConverter.ToUInt32(returnedSpecific[FIXED_RETURN_DATA..]);
        if (length == 0)
        {
            data = [];
            return true;
        }

        // The offset is relative to the specific data, which sits after the 8-byte descriptor
        // header; an offset of 40 gives a start of 48. A long keeps a large offset from
        // overflowing.
        long start = DESCRIPTOR_HEADER + (long)offset;
        // A size of zero, or an answer that would run past the buffer, fails. At most length bytes
        // are copied, and a shorter answer leaves the tail of data zeroed.
        if (size == 0 || start + Math.Min(size, (uint)length) > buffer.Length)
            return false;
        data = new byte[length];
        span.Slice((int)start, (int)Math.Min(size, (uint)length)).CopyTo(data);
        return true;
    }

    private static void Write(Span<byte> span, int offset, uint value) => BitConverter.TryWriteBytes(span[offset..], value);
}
