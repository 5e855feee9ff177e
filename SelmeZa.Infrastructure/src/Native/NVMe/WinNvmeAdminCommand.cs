/*
 * Builds a STORAGE_PROTOCOL_COMMAND buffer for one NVMe admin command, sends it with
 * DeviceIoControl and reports the outcome as a bool plus a failure text. A single managed buffer
 * holds the 80-byte header, the 64-byte submission queue entry, 64 bytes of error info and then
 * the data-in area. The driver reads the command from that buffer and writes status and data back
 * into it. Write and Read put and get four-byte fields at fixed offsets.
 */
using System.Runtime.InteropServices;

namespace SelmeZa.Infrastructure.Native.NVMe;

/// <summary>
/// Sends an NVMe admin command through IOCTL_STORAGE_PROTOCOL_COMMAND. The in-box driver takes
/// arbitrary admin commands only in WinPE; elsewhere it passes vendor-specific ones.
/// </summary>
internal static class WinNvmeAdminCommand
{
    private const uint STORAGE_PROTOCOL_STRUCTURE_VERSION = 1;
    private const uint PROTOCOL_TYPE_NVME = 3;
    private const uint STORAGE_PROTOCOL_COMMAND_FLAG_ADAPTER_REQUEST = 0x80000000;
    private const uint STORAGE_PROTOCOL_SPECIFIC_NVME_ADMIN_COMMAND = 0x01;
    private const uint STORAGE_PROTOCOL_STATUS_SUCCESS = 0x1;
    private const int STORAGE_PROTOCOL_COMMAND_LENGTH_NVME = 0x40;
    private const int ERROR_INFO_LENGTH = 64;

    // STORAGE_PROTOCOL_COMMAND: twenty DWORDs, then the command; its declared size is 84
    private const int HEADER_LENGTH = 80;
    private const uint STRUCTURE_LENGTH = 84;
    private const int FIELD_FLAGS = 12;
    private const int FIELD_RETURN_STATUS = 16;
    private const int FIELD_ERROR_CODE = 20;
    private const int FIELD_COMMAND_LENGTH = 24;
    private const int FIELD_ERROR_INFO_LENGTH = 28;
    private const int FIELD_DATA_FROM_DEVICE_LENGTH = 36;
    private const int FIELD_TIMEOUT = 40;
    private const int FIELD_ERROR_INFO_OFFSET = 44;
    private const int FIELD_DATA_FROM_DEVICE_OFFSET = 52;
    private const int FIELD_COMMAND_SPECIFIC = 56;
    private const int FIELD_FIXED_RETURN_DATA = 64;

    // Submission queue entry: opcode, namespace, command dwords 10 and 11
    private const int SQE_OPCODE = 0;
    private const int SQE_NSID = 4;
    private const int SQE_CDW10 = 40;
    private const int SQE_CDW11 = 44;

    /// <summary>
    /// Used for commands that return no data: the empty span makes both the data-from-device length
    /// and its offset zero.
    /// </summary>
    public static bool Send(DriveIoHandle handle, byte opcode, uint namespaceId, uint cdw10, uint cdw11, uint timeoutSeconds, out string? failure)
        => Send(handle, opcode, namespaceId, cdw10, cdw11, timeoutSeconds, [], out failure);

    /// <summary>
    /// Sends the command with an optional data-in buffer, which gets what the device returned.
    /// </summary>
    public static unsafe bool Send(DriveIoHandle handle, byte opcode, uint namespaceId, uint cdw10, uint cdw11, uint timeoutSeconds, Span<byte> dataIn, out string? failure)
    {
        failure = null;
        // A handle that failed to open reports the error from its open attempt, and no IOCTL is
        // sent.
        if (!handle.IsOpen)
        {
            failure = $"Win32 error {handle.OpenError}";
            return false;
        }

        // The command sits at 80, the error info at 80 + 64 = 144 and the data at 144 + 64 = 208,
        // so a 512-byte dataIn makes a 720-byte buffer.
        int errorInfoOffset = HEADER_LENGTH + STORAGE_PROTOCOL_COMMAND_LENGTH_NVME;
        int dataOffset = errorInfoOffset + ERROR_INFO_LENGTH;
        var buffer = new byte[dataOffset + dataIn.Length];
        var span = buffer.AsSpan();
        Write(span, 0, STORAGE_PROTOCOL_STRUCTURE_VERSION);
        Write(span, 4, STRUCTURE_LENGTH);
        Write(span, 8, PROTOCOL_TYPE_NVME);
        Write(span, FIELD_FLAGS, STORAGE_PROTOCOL_COMMAND_FLAG_ADAPTER_REQUEST);
        Write(span, FIELD_COMMAND_LENGTH, STORAGE_PROTOCOL_COMMAND_LENGTH_NVME);
        Write(span, FIELD_ERROR_INFO_LENGTH, ERROR_INFO_LENGTH);
        Write(span, FIELD_DATA_FROM_DEVICE_LENGTH, (uint)dataIn.Length);
        Write(span, FIELD_TIMEOUT, timeoutSeconds);
        Write(span, FIELD_ERROR_INFO_OFFSET, (uint)errorInfoOffset);
        // With no data the offset is written as zero rather than 208.
        Write(span, FIELD_DATA_FROM_DEVICE_OFFSET, dataIn.Length > 0 ? (uint)dataOffset : 0);
        Write(span, FIELD_COMMAND_SPECIFIC, STORAGE_PROTOCOL_SPECIFIC_NVME_ADMIN_COMMAND);

        // The submission queue entry is filled in place inside the buffer; every byte not written
        // stays zero from the allocation, so all other command dwords are zero.
        var command = span.Slice(HEADER_LENGTH, STORAGE_PROTOCOL_COMMAND_LENGTH_NVME);
        command[SQE_OPCODE] = opcode;
        Write(command, SQE_NSID, namespaceId);
        Write(command, SQE_CDW10, cdw10);
        Write(command, SQE_CDW11, cdw11);

        uint returned = 0;
        bool sent;
        // The array is pinned for the call, and the same address serves as input and output, so
        // the driver's return status and data land in buffer and are read through span afterwards.
        fixed (byte* pointer = buffer)
        {
            sent = WinApi.DeviceIoControl(handle.Value, Constants.IOCTL_STORAGE_PROTOCOL_COMMAND,
                (IntPtr)pointer, (uint)buffer.Length, (IntPtr)pointer, (uint)buffer.Length, ref returned, IntPtr.Zero);
        }

        // A failed IOCTL reports the last Win32 error and leaves dataIn untouched.
        if (!sent)
        {
            failure = $"Win32 error {Marshal.GetLastWin32Error()}";
            return false;
        }

        uint status = Read(span, FIELD_RETURN_STATUS);
        // Delivery alone is not success: the protocol return status in the header must equal the
        // success value. Otherwise the text carries that status, the error code and the first
        // fixed return data dword as completion dword 0.
        if (status != STORAGE_PROTOCOL_STATUS_SUCCESS)
        {
            failure = $"protocol status 0x{status:X}, error code 0x{Read(span, FIELD_ERROR_CODE):X}, completion dword 0 0x{Read(span, FIELD_FIXED_RETURN_DATA):X8}";
            return false;
        }

        // Only on success is the data area copied out, exactly dataIn.Length bytes from offset
        // 208.
        span.Slice(dataOffset, dataIn.Length).CopyTo(dataIn);
        return true;
    }

    /// <summary>
    /// Writes in the machine's byte order; the offset must leave at least four bytes in the span.
    /// </summary>
    private static void Write(Span<byte> span, int offset, uint value) => BitConverter.TryWriteBytes(span[offset..], value);

    /// <summary>
    /// Reads in the machine's byte order, with the same four-byte requirement as Write.
    /// </summary>
    private static uint Read(ReadOnlySpan<byte> span, int offset) => BitConverter.ToUInt32(span[offset..]);
}
