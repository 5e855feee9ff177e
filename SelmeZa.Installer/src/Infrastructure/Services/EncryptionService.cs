using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Interfaces;
using System.Text;

#pragma warning disable IDE0058 // Expression value is never used

namespace SelmeZa.Infrastructure.Services
{
    /// <summary>
    /// Every failure is logged and reported as an empty string, never as an exception.
    /// </summary>
    public class EncryptionService(IConditionalLogger logger) : IEncryptionService
    {
        private const int BUFFER_SIZE = 256;
        private readonly IConditionalLogger __Logger = logger;

        /// <summary>
        /// Encrypts the data object asynchronously.
        /// </summary>
        /// <typeparam name="T">The type of the data object to be encrypted.</typeparam>
        /// <param name="dataObject">The data object to be encrypted.</param>
        /// <param name="encryptionKey">The encryption key.</param>
        /// <returns>A Task representing the asynchronous operation.</returns>
        public async Task<string> EncryptAsync<T>(T dataObject, string encryptionKey = "") => await Task.Run(() =>
        {
            return Encrypt(dataObject, encryptionKey);
        });

        /// <summary>
        /// Encrypts the SHA-256 hash of the serialized data object using the specified encryption key.
        /// </summary>
        /// <typeparam name="T">The type of the data object to encrypt.</typeparam>
        /// <param name="dataObject">The data object to encrypt.</param>
        /// <returns>The encrypted data as a Base64 string, or an empty string on failure.</returns>
        public string Encrypt<T>(T dataObject, string encryptionKey = "")
        {
            if (dataObject == null)
                return string.Empty;

            byte[] encryptionKeyBytes = null;
            IntPtr encryptionKeyBytesPtr = IntPtr.Zero;
            IntPtr inputPtr = IntPtr.Zero;
            IntPtr outputPtr = IntPtr.Zero;
            try
            {
                byte[] inputBytes = HashingHelper.ComputeSHA256(SerializationHelper.SerializeObjectToByteArray(dataObject));

                inputPtr = Marshal.AllocHGlobal(inputBytes.Length);

                // The SHA-256 digest is always 32 bytes, so this doubles to 64 and the 256-byte
                // floor always wins.
                int outputBufferSize = Math.Max(inputBytes.Length * 2, BUFFER_SIZE);

                outputPtr = Marshal.AllocHGlobal(outputBufferSize);

                Marshal.Copy(inputBytes, 0, inputPtr, inputBytes.Length);

                // With an empty key, IntPtr.Zero is passed and the native side receives no key
                // pointer.
                if (!string.IsNullOrEmpty(encryptionKey))
                {
                    // The key is passed as a bare pointer with no length, so it is NUL-terminated
                    // here.
                    encryptionKeyBytes = Encoding.UTF8.GetBytes(encryptionKey + "\0");
                    encryptionKeyBytesPtr = Marshal.AllocHGlobal(encryptionKeyBytes.Length);
                    Marshal.Copy(encryptionKeyBytes, 0, encryptionKeyBytesPtr, encryptionKeyBytes.Length);
                }

                var result = EncryptData(inputPtr, inputBytes.Length, outputPtr, outputBufferSize, encryptionKeyBytesPtr);

                // A positive return is the number of bytes written to outputPtr. Zero or a
                // negative value is treated as an error code.
                if (result > 0)
                {
                    byte[] resultBytes = new byte[result];

                    Marshal.Copy(outputPtr, resultBytes, 0, result);

                    return Convert.ToBase64String(resultBytes);
                }

                __Logger.Log($"Encryption failed with error code: {result}");

            }
            catch (Exception ex)
            {
                __Logger.Log($"Can't serialize object. Error => {ex}");
            }
            finally
            {
                // FreeHGlobal does nothing for IntPtr.Zero, so this is safe to reach before any
                // allocation succeeded.
                Marshal.FreeHGlobal(inputPtr);
                Marshal.FreeHGlobal(outputPtr);

                if (encryptionKeyBytesPtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(encryptionKeyBytesPtr);

                // Wipes the managed copy of the key bytes after use. The key string itself is not
                // cleared.
                if (encryptionKeyBytes != null)
                    Array.Clear(encryptionKeyBytes, 0, encryptionKeyBytes.Length);
            }

            return string.Empty;
        }

        [DllImport("SelmeZa.Communication.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EncryptData(IntPtr messagePtr, int messageLength, IntPtr outputBuffer, int outputBufferSize, IntPtr customKeyXmlPtr);
    }
}
