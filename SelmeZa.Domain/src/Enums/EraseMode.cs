/*
 * Erase methods: overwrite, sanitize, Format NVM and secure erase variants; Overwrite is the
 * default.
 */
namespace SelmeZa.Domain.Enums;

public enum EraseMode
{
    Overwrite,
    SanitizeBlock,
    SanitizeCrypto,
    SanitizeOverwrite,
    FormatNvm,
    FormatNvmCrypto,
    SecureErase,
    SecureEraseEnhanced,
    SanitizeUnknown,
}
