using System.Security.Cryptography;

namespace SelmeZa.Common.Helpers;

/// <summary>
/// Hashing helper for SHA256 and SHA1 digests.
/// </summary>
public static class HashingHelper
{
    /// <summary>
    /// Returns the 32-byte SHA-256 digest of data; a new hasher per call, disposed on return.
    /// </summary>
    public static byte[] ComputeSHA256(byte[] data)
    {
        using var sha256 = SHA256.Create();
        return sha256.ComputeHash(data);
    }

    /// <summary>
    /// Returns the 20-byte SHA-1 digest of data.
    /// </summary>
    public static byte[] ComputeSHA1(byte[] data)
    {
        using var sha1 = SHA1.Create();
        return sha1.ComputeHash(data);
    }
}
