/*
 * Computes SHA-256 and SHA-1 digests of byte arrays; each call creates and disposes its own
 * algorithm instance, so calls share no state.
 */
using System.Security.Cryptography;

#pragma warning disable CA1416 // Validate platform compatibility

namespace SelmeZa.Common.Helpers
{
    public static class HashingHelper
    {
        /// <summary>
        /// Returns a 32-byte digest for any input length.
        /// </summary>
        public static byte[] ComputeSHA256(byte[] data)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash(data);

                return hash;
            }
        }

        public static byte[] ComputeSHA1(byte[] data)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                var hash = sha1.ComputeHash(data);

                return hash;
            }
        }
    }
}
