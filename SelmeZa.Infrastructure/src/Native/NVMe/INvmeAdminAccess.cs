using SelmeZa.Infrastructure.Native.DriveConnection;
using SelmeZa.Infrastructure.Native.NVMe.Usb;
using SelmeZa.Infrastructure.Native.SCSI;

namespace SelmeZa.Infrastructure.Native.NVMe;

/// <summary>
/// The admin-channel methods both the OS route and the bridge routes implement. Each
/// implementation opens a fresh handle per call and shares no state between calls, so it is
/// deliberately not IDisposable.
/// </summary>
internal interface INvmeAdminAccess : INvmeStatusAccess
{
    /// <summary>
    /// Whether Windows passes these commands only in WinPE.
    /// </summary>
    bool RequiresWinPe { get; }

    /// <summary>
    /// Whether a command can be sent while another one is still running.
    /// </summary>
    bool SupportsConcurrentCommands { get; }

    bool TryGetIdentifyController(out byte[] identifyData);

    bool TryGetIdentifyNamespace(uint namespaceId, out byte[] namespaceData);

    /// <summary>SANITIZE STATUS log page (LID 0x81), 512 bytes.</summary>
    new bool TryGetSanitizeStatusLog(out byte[] logData);

    bool TrySendNoData(byte opcode, uint namespaceId, uint cdw10, uint cdw11, uint timeoutSeconds, out string? failure);
}

internal interface INvmeStatusAccess
{
    string Transport { get; }

    /// <summary>
    /// Reading sanitize status is the only operation basic-only bridge routes can do.
    /// </summary>
    bool TryGetSanitizeStatusLog(out byte[] logData);
}

internal interface INvmeLongCommandAccess
{
    /// <summary>
    /// Sends one admin No-Data command. The protocol outcome and the transport failure are
    /// reported separately.
    /// </summary>
    NvmeCommandOutcome SendLongNoData(
        byte opcode,
        uint namespaceId,
        uint cdw10,
        uint cdw11,
        uint timeoutSeconds,
        out string? failure);
}

internal static class NvmeCommandOutcomeExtensions
{
    /// <summary>
    /// True maps to Completed and false to Failed; a bool cannot carry any other outcome.
    /// </summary>
    public static NvmeCommandOutcome ToCommandOutcome(this bool isCompleted) =>
        isCompleted ? NvmeCommandOutcome.Completed : NvmeCommandOutcome.Failed;
}
