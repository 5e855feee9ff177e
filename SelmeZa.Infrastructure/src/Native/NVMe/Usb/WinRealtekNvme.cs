using SelmeZa.Infrastructure.Native.SCSI;

namespace SelmeZa.Infrastructure.Native.NVMe.Usb;

/// <summary>
/// The Realtek (RTL9210/9220) NVMe pass-through CDB, E4h: the transfer length little-endian in
/// bytes 1-2 and the opcode in byte 3. The basic form carries the low byte of command dword 10;
/// the full form carries dwords 10 and 11 and the namespace whole.
/// </summary>
internal static class RealtekNvmeCommand
{
    public const byte CDB_OPCODE = 0xE4;

    public static byte[] BuildBasicDataInCdb(byte opcode, uint cdw10, int length)
    {
        var cdb = new byte[16];
        cdb[0] = CDB_OPCODE;
        cdb[1] = (byte)length;
        cdb[2] = (byte)(length >> 8);
        cdb[3] = opcode;
        cdb[4] = (byte)cdw10;
        return cdb;
    }

    public static byte[] BuildCdb(byte opcode, uint namespaceId, uint cdw10, uint cdw11, int length)
    {
        var cdb = BuildBasicDataInCdb(opcode, cdw10, length);
        BitConverter.TryWriteBytes(cdb.AsSpan(4, 4), cdw10);
        BitConverter.TryWriteBytes(cdb.AsSpan(8, 4), cdw11);
        BitConverter.TryWriteBytes(cdb.AsSpan(12, 4), namespaceId);
        return cdb;
    }
}

internal static class WinRealtekNvme
{
    // Win32 errors of a command the bridge stopped answering: the semaphore timeout, a timeout,
    // an I/O device error.
    private static readonly int[] __NoAnswerErrors = [121, 1460, 1117];

    public static bool SendAdminDataIn(DriveIoHandle handle, byte opcode, uint namespaceId, uint cdw10, uint cdw11, uint timeoutSeconds, Span<byte> data, out string? failure)
        => BridgeNvme.Send(handle, RealtekNvmeCommand.BuildCdb(opcode, namespaceId, cdw10, cdw11, data.Length), ScsiPassthrough.SCSI_IOCTL_DATA_IN, data, timeoutSeconds, out failure);

    public static bool SendAdminNoData(DriveIoHandle handle, byte opcode, uint namespaceId, uint cdw10, uint cdw11, uint timeoutSeconds, out string? failure)
        => BridgeNvme.Send(handle, RealtekNvmeCommand.BuildCdb(opcode, namespaceId, cdw10, cdw11, 0), ScsiPassthrough.SCSI_IOCTL_DATA_UNSPECIFIED, [], timeoutSeconds, out failure);

    /// <summary>
    /// A long command the bridge drops without an answer is unconfirmed, not failed: the drive
    /// may still be working on it.
    /// </summary>
    public static NvmeCommandOutcome SendAdminLongNoData(DriveIoHandle handle, byte opcode, uint namespaceId, uint cdw10, uint cdw11, uint timeoutSeconds, out string? failure)
    {
        var result = ScsiPassthrough.Send(handle, RealtekNvmeCommand.BuildCdb(opcode, namespaceId, cdw10, cdw11, 0), ScsiPassthrough.SCSI_IOCTL_DATA_UNSPECIFIED, [], timeoutSeconds);
        failure = result.Succeeded ? null : result.Describe();
        if (result.Succeeded)
            return NvmeCommandOutcome.Completed;
        return !result.Sent && __NoAnswerErrors.Contains(result.Win32Error) ? NvmeCommandOutcome.Unconfirmed : NvmeCommandOutcome.Failed;
    }
}
