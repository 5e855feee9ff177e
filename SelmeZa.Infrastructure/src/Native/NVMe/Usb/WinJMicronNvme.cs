using System.Buffers.Binary;
using SelmeZa.Infrastructure.Native.SCSI;

namespace SelmeZa.Infrastructure.Native.NVMe.Usb;

/// <summary>
/// NVMe admin commands through a JMicron bridge (JMS58x): a 12-byte A1h CDB in three steps. The
/// command goes out as a 512-byte payload behind the "NVME" signature, the data phase follows,
/// and the completion comes back as a 512-byte reply behind the same signature.
/// </summary>
internal static class WinJMicronNvme
{
    private const byte CDB_OPCODE = 0xA1;
    private const byte ADMIN = 0x80;
    private const byte PROTOCOL_COMMAND = 0x0;
    private const byte PROTOCOL_NON_DATA = 0x1;
    private const byte PROTOCOL_DMA_IN = 0x2;
    private const byte PROTOCOL_RESPONSE = 0xF;
    private const uint SIGNATURE = 0x454D564E; // "NVME"
    private const int PAYLOAD_LENGTH = 512;

    // Payload dwords: signature, reserved, then the submission queue entry
    private const int PAYLOAD_OPCODE = 8;
    private const int PAYLOAD_NSID = 12;
    private const int PAYLOAD_CDW10 = 48;
    private const int PAYLOAD_CDW11 = 52;
    // Reply: signature, reserved, then the completion queue entry
    private const int REPLY_STATUS = 20;

    private const int IDENTIFY_CHECKED_LENGTH = 512;

    public static bool SendAdminDataIn(DriveIoHandle handle, byte opcode, uint namespaceId, uint cdw10, uint cdw11, uint timeoutSeconds, Span<byte> data, out string? failure)
        => Send(handle, opcode, namespaceId, cdw10, cdw11, timeoutSeconds, PROTOCOL_DMA_IN, data, out failure);

    public static bool SendAdminNoData(DriveIoHandle handle, byte opcode, uint namespaceId, uint cdw10, uint cdw11, uint timeoutSeconds, out string? failure)
        => Send(handle, opcode, namespaceId, cdw10, cdw11, timeoutSeconds, PROTOCOL_NON_DATA, [], out failure);

    /// <summary>
    /// The bridge may answer with only the first 512 bytes, so only they are checked.
    /// </summary>
    public static bool IsIdentifyAnswer(ReadOnlySpan<byte> data)
        => data.Length >= IDENTIFY_CHECKED_LENGTH && data[..IDENTIFY_CHECKED_LENGTH].ContainsAnyExcept((byte)0)
           && BinaryPrimitives.ReadUInt32LittleEndian(data) != SIGNATURE;

    private static bool Send(DriveIoHandle handle, byte opcode, uint namespaceId, uint cdw10, uint cdw11, uint timeoutSeconds, byte protocol, Span<byte> data, out string? failure)
    {
        var payload = new byte[PAYLOAD_LENGTH];
        BinaryPrimitives.WriteUInt32LittleEndian(payload, SIGNATURE);
        payload[PAYLOAD_OPCODE] = opcode;
        BinaryPrimitives.WriteUInt32LittleEndian(payload.AsSpan(PAYLOAD_NSID), namespaceId);
        BinaryPrimitives.WriteUInt32LittleEndian(payload.AsSpan(PAYLOAD_CDW10), cdw10);
        BinaryPrimitives.WriteUInt32LittleEndian(payload.AsSpan(PAYLOAD_CDW11), cdw11);

        var command = ScsiPassthrough.Send(handle, Cdb(PROTOCOL_COMMAND, PAYLOAD_LENGTH), ScsiPassthrough.SCSI_IOCTL_DATA_OUT, payload, timeoutSeconds);
        if (!command.Succeeded)
        {
            failure = $"command step: {command.Describe()}";
            return false;
        }

        var transfer = ScsiPassthrough.Send(handle, Cdb(protocol, data.Length),
            data.Length > 0 ? ScsiPassthrough.SCSI_IOCTL_DATA_IN : ScsiPassthrough.SCSI_IOCTL_DATA_UNSPECIFIED, data, timeoutSeconds);
        if (!transfer.Succeeded)
        {
            failure = $"data step: {transfer.Describe()}";
            return false;
        }

        var reply = new byte[PAYLOAD_LENGTH];
        var response = ScsiPassthrough.Send(handle, Cdb(PROTOCOL_RESPONSE, PAYLOAD_LENGTH), ScsiPassthrough.SCSI_IOCTL_DATA_IN, reply, timeoutSeconds);
        if (!response.Succeeded || BinaryPrimitives.ReadUInt32LittleEndian(reply) != SIGNATURE)
        {
            failure = $"response step: {response.Describe()}";
            return false;
        }

        // Status field: bits 31:17 of completion dword 3
        uint status = BinaryPrimitives.ReadUInt32LittleEndian(reply.AsSpan(REPLY_STATUS)) >> 17;
        failure = status == 0 ? null : $"NVMe status 0x{status:X4}";
        return status == 0;
    }

    private static byte[] Cdb(byte protocol, int length)
        => [CDB_OPCODE, (byte)(ADMIN | protocol), (byte)(length >> 16), (byte)(length >> 8), (byte)length, 0, 0, 0, 0, 0, 0, 0];
}
