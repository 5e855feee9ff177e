namespace SelmeZa.Infrastructure.Native.NVMe;

/// <summary>
/// How an NVMe admin command ended: completed, refused or failed, or with no answer from the
/// drive (a long command whose end could not be seen).
/// </summary>
public enum NvmeCommandOutcome
{
    Completed,
    Failed,
    Unconfirmed,
}

/// <summary>Sends one admin command with a data-in phase through a bridge.</summary>
internal delegate bool BridgeAdminDataIn(DriveIoHandle handle, byte opcode, uint namespaceId, uint cdw10, uint cdw11, uint timeoutSeconds, Span<byte> data, out string? failure);

/// <summary>Sends one admin command without data through a bridge.</summary>
internal delegate bool BridgeAdminNoData(DriveIoHandle handle, byte opcode, uint namespaceId, uint cdw10, uint cdw11, uint timeoutSeconds, out string? failure);

/// <summary>Sends one long-running admin command without data through a bridge.</summary>
internal delegate NvmeCommandOutcome BridgeAdminLongNoData(DriveIoHandle handle, byte opcode, uint namespaceId, uint cdw10, uint cdw11, uint timeoutSeconds, out string? failure);

/// <summary>Whether the data a bridge returned is an answer to Identify.</summary>
internal delegate bool BridgeIdentifyCheck(ReadOnlySpan<byte> data);

/// <summary>
/// Get Log Page (02h) command dword 10.
/// </summary>
public static class NvmeLogPageCommand
{
    public const byte OPCODE = 0x02;

    /// <summary>
    /// Log page identifier in bits 7:0 and the number of dwords less one (NUMDL) in bits 31:16;
    /// 512 bytes of log 81h give 0x007F0081.
    /// </summary>
    public static uint BuildCdw10(byte logId, int length)
        => (uint)(((length / 4 - 1) & 0xFFFF) << 16) | logId;
}
