using SelmeZa.Infrastructure.Native.SCSI;

namespace SelmeZa.Infrastructure.Native.ATA.Sanitize;

/// <summary>
/// The ATA sanitize commands of one drive, over whichever transport reaches it.
/// </summary>
public interface IAtaSanitizeAccess
{
    bool RequiresWinPe { get; }

    string Transport { get; }

    /// <summary>
    /// Sends one SANITIZE DEVICE command; the registers the drive returned come back either way.
    /// </summary>
    bool TrySend(AtaSanitizeRequest request, out AtaReturnRegisters registers, out string failure);
}
