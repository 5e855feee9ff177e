/*
 * Format NVM variant; UserDataErase is 0 and the default value.
 */
namespace SelmeZa.Domain.Enums;

public enum FormatNvmMode
{
    UserDataErase,
    CryptoErase,
}
