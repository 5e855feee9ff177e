/*
 * Sends each sanitize request as one extended non-data ATA command through WinATA, opening a fresh
 * command handle for every call.
 */
using System.Runtime.Versioning;
using SelmeZa.Infrastructure.Native.DriveConnection;
using SelmeZa.Infrastructure.Native.SCSI;

namespace SelmeZa.Infrastructure.Native.ATA.Sanitize;

// Sends sanitize commands through the drive's own ATA pass-through, which requires WinPE.
[SupportedOSPlatform("windows")]
internal sealed class DirectAtaSanitizeAccess(IDriveConnection connection) : IAtaSanitizeAccess
{
    private IDriveConnection conn = connection;

    public bool RequiresWinPe => true;

    public string Transport => "ATA pass-through";

    /// <summary>
    /// The handle is disposed when the method returns; feature and count go through as full 16-bit
    /// values, with a 30 second timeout.
    /// </summary>
    public bool TrySend(AtaSanitizeRequest request, out AtaReturnRegisters registers, out string failure)
    {
        using var handle = conn.OpenForCommands();

        return WinATA.TrySendExtendedNonData(
            handle,
            AtaSanitizeCommand.OPCODE,
            request.Feature,
            request.Count,
            request.Lba,
            timeoutSeconds: 30u,
            out registers,
            out failure);
    }
}
