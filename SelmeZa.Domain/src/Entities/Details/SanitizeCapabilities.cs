/*
 * Each capability is a single bit, so a device's supported set combines with bitwise OR, and None
 * (0) means nothing is supported.
 */
namespace SelmeZa.Domain.Entities.Details;

[Flags]
public enum SanitizeCapabilities
{
    None                           = 0,
    CryptoErase                    = 1 << 0,
    BlockErase                     = 1 << 1,
    Overwrite                      = 1 << 2,
    NoDeallocateNotRequired        = 1 << 3,
    FormatNvm                      = 1 << 4,
    FormatCryptoErase              = 1 << 5,
}
