/*
 * Flags enum of hash algorithms that can be combined, with display names for single values.
 */
namespace SelmeZa.Domain.Entities;

[Flags]
public enum DigestType
{
    None = 0,
    MD5 = 1 << 0,
    SHA1 = 1 << 1,
    SHA256 = 1 << 2,
    SHA512 = 1 << 3,
}

public static class DigestTypeExtensions
{
    public static string ToFriendlyString(this DigestType type)
    {
        // Combined or unknown values fall back to ToString, so MD5 | SHA1 gives "MD5, SHA1".
        return type switch
        {
            DigestType.MD5 => "MD5",
            DigestType.SHA1 => "SHA-1",
            DigestType.SHA256 => "SHA-256",
            DigestType.SHA512 => "SHA-512",
            _ => type.ToString(),
        };
    }
}
