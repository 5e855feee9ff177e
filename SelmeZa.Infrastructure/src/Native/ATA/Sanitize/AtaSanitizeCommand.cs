using SelmeZa.Domain.Enums;

namespace SelmeZa.Infrastructure.Native.ATA.Sanitize;

// What one sanitize ATA command carries in the drive's task file
public readonly record struct AtaSanitizeRequest(ushort Feature, ulong Lba, ushort Count);

// The ATA sanitize group: the opcode, the feature a command is issued with,
// and the command identifier each one takes.
public static class AtaSanitizeCommand
{
    // SANITIZE DEVICE
    public const byte OPCODE = 0xB4;

    public const ushort FEATURE_STATUS = 0x00;

    public const ushort FEATURE_CRYPTO_SCRAMBLE = 0x11;

    public const ushort FEATURE_BLOCK_ERASE = 0x12;

    public const ushort FEATURE_OVERWRITE = 0x14;

    // The command identifiers each sanitize command carries in its LBA
    public const ulong LBA_CRYPTO_SCRAMBLE = 0x4372_7970;

    public const ulong LBA_BLOCK_ERASE = 0x426B_4572;

    public const ulong LBA_OVERWRITE = 0x4F57;

    public const ulong LBA_STATUS = 0x0000_0000;

    // Overwrite's identifier sits above the 32-bit pattern
    private const int OVERWRITE_KEY_SHIFT = 32;

    // Asks the status request to clear a failed sanitize operation
    public const ushort COUNT_CLEAR_FAILURE_MODE = 0x0001;

    // Permits leaving the sanitize state after a failed operation
    public const ushort COUNT_ALLOW_UNRESTRICTED_EXIT = 0x0010;

    // A single overwrite pass
    private const ushort DEFAULT_OVERWRITE_PASSES = 1;

    // The status request, optionally clearing a failed operation
    public static AtaSanitizeRequest Status(bool clearFailureMode = false)
        => new(FEATURE_STATUS, LBA_STATUS, clearFailureMode ? COUNT_CLEAR_FAILURE_MODE : (ushort)0);

    /// <summary>
    /// Throws for any action without an ATA mapping; overwritePattern is read only for Overwrite.
    /// </summary>
    public static AtaSanitizeRequest For(SanitizeAction action, uint overwritePattern)
        => action switch
        {
            SanitizeAction.CryptoErase => new AtaSanitizeRequest(
                FEATURE_CRYPTO_SCRAMBLE, LBA_CRYPTO_SCRAMBLE, COUNT_ALLOW_UNRESTRICTED_EXIT),
            SanitizeAction.BlockErase => new AtaSanitizeRequest(
                FEATURE_BLOCK_ERASE, LBA_BLOCK_ERASE, COUNT_ALLOW_UNRESTRICTED_EXIT),
            SanitizeAction.Overwrite => Overwrite(overwritePattern),
            _ => throw new ArgumentOutOfRangeException(nameof(action), action, "The action has no ATA translation")
        };

    /// <summary>
    /// The pattern fills the low 32 bits under the identifier, e.g. pattern 0xAABBCCDD gives LBA
    /// 0x4F57_AABB_CCDD, and the count is 0x0010 | 1 = 0x0011.
    /// </summary>
    private static AtaSanitizeRequest Overwrite(uint pattern)
        => new(FEATURE_OVERWRITE, (LBA_OVERWRITE << OVERWRITE_KEY_SHIFT) | pattern,
            COUNT_ALLOW_UNRESTRICTED_EXIT | DEFAULT_OVERWRITE_PASSES);
}
