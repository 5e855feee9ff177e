namespace SelmeZa.Infrastructure.Native.ATA.Security;

/// <summary>
/// The ATA security feature set as IDENTIFY DEVICE word 128 reports it, with the erase times of
/// words 89 and 90.
/// </summary>
public readonly record struct AtaSecurityState(
    bool Supported,
    bool Enabled,
    bool Locked,
    bool Frozen,
    bool CountExpired,
    bool EnhancedSupported,
    int NormalEraseMinutes,
    int EnhancedEraseMinutes)
{
    public static AtaSecurityState FromIdentify(in ATA_IDENTIFY_DEVICE identify) => new(
        identify.SecuritySupported(),
        identify.SecurityEnabled(),
        identify.SecurityLocked(),
        identify.SecurityFrozen(),
        identify.SecurityCountExpired(),
        identify.SecuritySupported() && identify.EnhancedEraseSupported(),
        EraseMinutes(identify.TimeReqForSecurityErase),
        EraseMinutes(identify.TimeReqForEnhancedSecure));

    /// <summary>
    /// Two-minute units: bits 14:0 where bit 15 marks the extended format, bits 7:0 otherwise.
    /// Zero means the time is not reported.
    /// </summary>
    private static int EraseMinutes(ushort word)
        => (word & 0x8000) != 0 ? (word & 0x7FFF) * 2 : (word & 0xFF) * 2;
}

/// <summary>
/// The ATA security commands the application sends.
/// </summary>
public enum AtaSecurityOperation
{
    Unlock,
    DisablePassword,
    SetPassword,
    ErasePrepare,
    EraseUnit,
}

/// <summary>
/// The ATA security feature set of one drive, over whichever transport reaches it.
/// </summary>
public interface IAtaSecurityAccess
{
    bool RequiresWinPe { get; }

    string Transport { get; }

    /// <summary>
    /// The security state from a fresh IDENTIFY DEVICE, or null when the drive did not answer.
    /// </summary>
    AtaSecurityState? ReadState();

    /// <summary>
    /// Sends one security command with the user password; the mode matters only to ERASE UNIT.
    /// </summary>
    bool TrySend(AtaSecurityOperation operation, SelmeZa.Domain.Enums.SecureEraseMode mode, string password, uint timeoutSeconds, out string failure);
}
