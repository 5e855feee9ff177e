/*
 * Sanitize operation to request; BlockErase is 0 and the default.
 */
namespace SelmeZa.Domain.Enums;

public enum SanitizeAction
{
    BlockErase,
    CryptoErase,
    Overwrite,
}
