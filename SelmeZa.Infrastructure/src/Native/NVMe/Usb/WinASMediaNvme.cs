using SelmeZa.Infrastructure.Native.SCSI;

namespace SelmeZa.Infrastructure.Native.NVMe.Usb;

/// <summary>
/// The ASMedia (ASM236x) NVMe pass-through CDB, E6h. The basic form carries the opcode and two
/// bytes of command dword 10, enough for Identify and Get Log Page; the full form also carries
/// the rest of dword 10, dword 11 and the namespace.
/// </summary>
internal static class ASMediaNvmeCommand
{
    public const byte CDB_OPCODE = 0xE6;

    public static byte[] BuildBasicCdb(byte opcode, uint cdw10)
    {
        var cdb = new byte[16];
        cdb[0] = CDB_OPCODE;
        cdb[1] = opcode;
        cdb[3] = (byte)cdw10;
        cdb[7] = (byte)(cdw10 >> 16);
        return cdb;
    }

    public static byte[] BuildCdb(byte opcode, uint namespaceId, uint cdw10, uint cdw11)
    {
        var cdb = BuildBasicCdb(opcode, cdw10);
        cdb[4] = (byte)(cdw10 >> 8);
        cdb[8] = (byte)(cdw10 >> 24);
        BitConverter.TryWriteBytes(cdb.AsSpan(9, 4), cdw11);
        cdb[13] = (byte)namespaceId;
        cdb[14] = (byte)(namespaceId >> 8);
        cdb[15] = (byte)(namespaceId >> 16);
        return cdb;
    }
}

internal static class WinASMediaNvme
{
    public static bool SendAdminDataIn(DriveIoHandle handle, byte opcode, uint namespaceId, uint cdw10, uint cdw11, uint timeoutSeconds, Span<byte> data, out string? failure)
        => BridgeNvme.Send(handle, ASMediaNvmeCommand.BuildCdb(opcode, namespaceId, cdw10, cdw11), ScsiPassthrough.SCSI_IOCTL_DATA_IN, data, timeoutSeconds, out failure);

    public static bool SendAdminNoData(DriveIoHandle handle, byte opcode, uint namespaceId, uint cdw10, uint cdw11, uint timeoutSeconds, out string? failure)
        => BridgeNvme.Send(handle, ASMediaNvmeCommand.BuildCdb(opcode, namespaceId, cdw10, cdw11), ScsiPassthrough.SCSI_IOCTL_DATA_UNSPECIFIED, [], timeoutSeconds, out failure);
}

internal static class BridgeNvme
{
    public static bool Send(DriveIoHandle handle, byte[] cdb, byte direction, Span<byte> data, uint timeoutSeconds, out string? failure)
    {
        var result = ScsiPassthrough.Send(handle, cdb, direction, data, timeoutSeconds);
        failure = result.Succeeded ? null : result.Describe();
        return result.Succeeded;
    }
}
