namespace SelmeZa.Domain.Entities;

/// <summary>
/// Each digest is its own bit, so they combine, e.g. MD5 | SHA256 = 5.
/// </summary>
[Flags]
public enum DigestType
{
    None = 0,
    MD5 = 1 << 0,
    SHA1 = 1 << 1,
    SHA256 = 1 << 2,
    SHA512 = 1 << 3,
}
