namespace SelmeZa.Domain.Entities;

public enum DigestType
{
    SHA1,
    SHA256,
    SHA512
}

public static class DigestTypeExtensions
{
    /// <summary>
    /// Hyphenated display names; unlisted values fall back to the enum member name.
    /// </summary>
    public static string ToFriendlyString(this DigestType type)
    {
        return type switch
        {
            DigestType.SHA1 => "SHA-1",
            DigestType.SHA256 => "SHA-256",
            DigestType.SHA512 => "SHA-512",
            _ => type.ToString(),
        };
    }
}
