/*
 * Adapts one bridge's pass-through functions, given as delegates, to the admin, status and
 * long-command interfaces. Each method opens a fresh command handle, passes it to the matching
 * delegate and disposes it on return, so calls share no state. Identify reads try 4096 bytes
 * first, then one shorter retry only when a fallback length was given. A reply counts only if the
 * bridge's answer check accepts it.
 */
using SelmeZa.Infrastructure.Native.DriveConnection;

namespace SelmeZa.Infrastructure.Native.NVMe;

/// <summary>
/// Bridge pass-through admin access. Concurrent commands are not supported on this route.
/// </summary>
internal sealed class BridgeNvmeAdminAccess(
    IDriveConnection connection,
    string transport,
    BridgeAdminDataIn sendDataIn,
    BridgeAdminNoData sendNoData,
    BridgeIdentifyCheck isIdentifyAnswer,
    int? identifyFallbackLength = null,
    BridgeAdminLongNoData? sendLongNoData = null) : INvmeAdminAccess, INvmeStatusAccess, INvmeLongCommandAccess
{
    public bool RequiresWinPe => false;

    public string Transport => transport;

    public bool SupportsConcurrentCommands => false;

    /// <summary>
    /// CNS 1 asks for the Identify Controller page. CNS 0, on the next line, asks for the page of
    /// the given namespace.
    /// </summary>
    public bool TryGetIdentifyController(out byte[] identifyData) => TryIdentify(1, 0, out identifyData);

    public bool TryGetIdentifyNamespace(uint namespaceId, out byte[] namespaceData) => TryIdentify(0, namespaceId, out namespaceData);

    public bool TryGetSanitizeStatusLog(out byte[] logData)
    {
        logData = new byte[512];

        using var handle = connection.OpenForCommands();

        // Opcode 2 is Get Log Page. CDW10 encodes log 0x81 with the same 512-byte length as the
        // buffer, and the transport failure text is dropped.
        return sendDataIn(
            handle,
            2,
            0,
            NvmeLogPageCommand.BuildCdw10(logId: 0x81, length: 512),
            0,
            30u,
            logData.AsSpan(),
            out _);
    }

    public bool TrySendNoData(
        byte opcode,
        uint namespaceId,
        uint cdw10,
        uint cdw11,
        uint timeoutSeconds,
        out string? failure)
    {
        using var handle = connection.OpenForCommands();

        return sendNoData(handle, opcode, namespaceId, cdw10, cdw11, timeoutSeconds, out failure);
    }

    public NvmeCommandOutcome SendLongNoData(
        byte opcode,
        uint namespaceId,
        uint cdw10,
        uint cdw11,
        uint timeoutSeconds,
        out string? failure)
    {
        if (sendLongNoData is null)
        {
            // Without a long-command delegate, only Completed or Failed can come back, mapped from
            // the boolean result.
            return TrySendNoData(opcode, namespaceId, cdw10, cdw11, timeoutSeconds, out failure).ToCommandOutcome();
        }

        using var handle = connection.OpenForCommands();

        return sendLongNoData(handle, opcode, namespaceId, cdw10, cdw11, timeoutSeconds, out failure);
    }

    /// <summary>
    /// Reads the full identify page; when that fails and the bridge has a shorter fallback
    /// transfer length, retries once with it.
    /// </summary>
    private bool TryIdentify(uint cns, uint namespaceId, out byte[] data)
    {
        if (TryIdentify(cns, namespaceId, 4096, out data))
        {
            return true;
        }

        if (identifyFallbackLength is { } fallbackLength && TryIdentify(cns, namespaceId, fallbackLength, out data))
        {
            return true;
        }

        return false;
    }

    private bool TryIdentify(uint cns, uint namespaceId, int transferLength, out byte[] data)
    {
        // The buffer stays 4096 bytes on the shorter retry. A 512-byte fallback therefore fills
        // only the first 512 bytes, and the answer check sees zeros after them.
        data = new byte[4096];

        using var handle = connection.OpenForCommands();

        bool sent = sendDataIn(
            handle,
            6,
            namespaceId,
            cns,
            0,
            30u,
            data.AsSpan(..transferLength),
            out _);

        return sent && isIdentifyAnswer(data);
    }
}
