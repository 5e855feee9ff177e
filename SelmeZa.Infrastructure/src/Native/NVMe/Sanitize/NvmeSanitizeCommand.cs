/*
 * Builds the SANITIZE command dword 10 and the dword 11 overwrite pattern, and turns a Sanitize
 * Status log page into a SanitizeStatus. The parser maps the action field of the logged dword 10
 * back through the same SANACT constants the builder uses, so both directions share one action
 * encoding.
 */
using System.Buffers.Binary;
using System.Globalization;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Enums;

namespace SelmeZa.Infrastructure.Native.NVMe.Sanitize;

/// <summary>
/// SANITIZE (admin 84h) command dword 10.
/// </summary>
public static class NvmeSanitizeCommand
{
    /// <summary>
    /// Public because the log parser matches on them; exit failure mode has no SanitizeAction, so a
    /// logged value of 1 parses to no operation.
    /// </summary>
    public const uint SANACT_EXIT_FAILURE_MODE = 1;
    public const uint SANACT_BLOCK_ERASE = 2;
    public const uint SANACT_OVERWRITE = 3;
    public const uint SANACT_CRYPTO_ERASE = 4;

    // Allow Unrestricted Sanitize Exit
    private const uint AUSE = 1u << 3;
    /// <summary>
    /// Overwrite pass count sits in bits 7:4; one pass there is 0x10.
    /// </summary>
    private const int OWPASS_SHIFT = 4;
    private const uint ONE_OVERWRITE_PASS = 1;

    /// <summary>
    /// Every action sets AUSE (bit 3). BlockErase gives 2 | 8 = 0x0A, CryptoErase 4 | 8 = 0x0C,
    /// Overwrite 3 | 8 | 0x10 = 0x1B; any other action throws.
    /// </summary>
    public static uint BuildCdw10(SanitizeAction action) => action switch
    {
        SanitizeAction.BlockErase => SANACT_BLOCK_ERASE | AUSE,
        SanitizeAction.CryptoErase => SANACT_CRYPTO_ERASE | AUSE,
        SanitizeAction.Overwrite => SANACT_OVERWRITE | AUSE | ONE_OVERWRITE_PASS << OWPASS_SHIFT,
        _ => throw new ArgumentOutOfRangeException(nameof(action), action, "The action has no NVMe sanitize action"),
    };

    /// <summary>
    /// Sent alone with no AUSE or pass count, so dword 10 is just 1.
    /// </summary>
    public static uint BuildExitFailureModeCdw10() => SANACT_EXIT_FAILURE_MODE;
}

/// <summary>
/// The 32-bit overwrite pattern (command dword 11) from its hex text.
/// </summary>
public static class NvmeOverwritePattern
{
    /// <summary>
    /// "AABBCCDD" or "0xAABBCCDD"; no text gives a zero pattern.
    /// </summary>
    public static uint FromHex(string? hex)
    {
        // Null, empty or whitespace-only text gives 0 rather than an error.
        if (string.IsNullOrWhiteSpace(hex))
            return 0;
        var digits = hex.Trim();
        if (digits.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            digits = digits[2..];
        // Text that is not hex, or "0x" alone, makes uint.Parse throw FormatException; more than
        // eight digits throws OverflowException.
        return uint.Parse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
    }
}

/// <summary>
/// The Sanitize Status log page (81h).
/// </summary>
public static class NvmeSanitizeStatusLogParser
{
    private const int LOG_LENGTH = 20;
    private const int SPROG = 0;
    private const int SSTAT = 2;
    private const int SCDW10 = 4;
    /// <summary>
    /// Progress counts in 65536ths, so an SPROG of 32768 reads as 50 percent.
    /// </summary>
    private const double PROGRESS_SCALE = 65536;

    private const int STATUS_NEVER_SANITIZED = 0;
    private const int STATUS_COMPLETED = 1;
    private const int STATUS_IN_PROGRESS = 2;
    private const int STATUS_FAILED = 3;
    private const int STATUS_COMPLETED_NO_DEALLOCATE = 4;

    public static SanitizeStatus Parse(byte[]? page)
    {
        // A null or short page gives Unknown instead of reading past the end.
        if (page is null || page.Length < LOG_LENGTH)
            return SanitizeStatus.Unknown;

        ushort progress = BinaryPrimitives.ReadUInt16LittleEndian(page.AsSpan(SPROG));
        // Only the low three bits carry the status; higher bits of the word are dropped.
        int status = BinaryPrimitives.ReadUInt16LittleEndian(page.AsSpan(SSTAT)) & 0x7;
        var lastOperation = OperationOf(BinaryPrimitives.ReadUInt32LittleEndian(page.AsSpan(SCDW10)));
        return status switch
        {
            STATUS_NEVER_SANITIZED => new SanitizeStatus(SanitizeState.NeverSanitized, 0, lastOperation),
            STATUS_COMPLETED or STATUS_COMPLETED_NO_DEALLOCATE => new SanitizeStatus(SanitizeState.Success, 100, lastOperation),
            STATUS_IN_PROGRESS => new SanitizeStatus(SanitizeState.InProgress, progress * 100.0 / PROGRESS_SCALE, lastOperation),
            STATUS_FAILED => new SanitizeStatus(SanitizeState.Failed, 0, lastOperation),
            _ => SanitizeStatus.Unknown,
        };
    }

    /// <summary>
    /// Only the three action bits are read; exit failure mode and unknown values give null.
    /// </summary>
    private static SanitizeOperation? OperationOf(uint cdw10) => (cdw10 & 0x7) switch
    {
        NvmeSanitizeCommand.SANACT_BLOCK_ERASE => new SanitizeOperation(SanitizeAction.BlockErase),
        NvmeSanitizeCommand.SANACT_OVERWRITE => new SanitizeOperation(SanitizeAction.Overwrite),
        NvmeSanitizeCommand.SANACT_CRYPTO_ERASE => new SanitizeOperation(SanitizeAction.CryptoErase),
        _ => null,
    };
}
