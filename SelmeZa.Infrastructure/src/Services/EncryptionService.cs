/*
 * Serializes an object to bytes, hashes those bytes with SHA-256, and passes only the hash, with
 * an optional key string, to a native encryption routine. It returns the native output as Base64.
 * All three unmanaged buffers are released in the finally, so a failure at any step still frees
 * whatever was allocated. Any failure is logged and yields an empty string instead of an
 * exception.
 */
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Interfaces;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace SelmeZa.Infrastructure.Services;

/// <summary>
/// Provides methods to encrypt serializable objects using native functions.
/// </summary>
public class EncryptionService : IEncryptionService
{
    /// <summary>
    /// Floor for the native output buffer size. A 32-byte SHA-256 hash gives 32 * 2 = 64, which is
    /// below this floor, so the buffer is 256 bytes.
    /// </summary>
    private const int BUFFER_SIZE = 256;

    // The native EncryptData function writes the encrypted data to the output buffer and
    // returns the number of bytes actually written, or an error code.
    [DllImport("SelmeZa.Communication.dll", EntryPoint = "EncryptData", CallingConvention = CallingConvention.Cdecl)]
    public static extern int EncryptData(IntPtr messagePtr, int messageLength,
        IntPtr outputBuffer, int outputBufferSize, IntPtr customKeyXmlPtr);

    private readonly IConditionalLogger __Logger;

    public EncryptionService(IConditionalLogger logger)
    {
        __Logger = logger;
    }

    /// <summary>
    /// Runs the synchronous Encrypt on the thread pool so the blocking native call stays off the
    /// caller's thread. Results and failure handling are unchanged.
    /// </summary>
    public async Task<string> EncryptAsync<T>(T dataObject, string encryptionKey = "")
    {
        return await Task.Run(() => Encrypt(dataObject, encryptionKey));
    }

    public string Encrypt<T>(T dataObject, string encryptionKey = "")
    {
        if (dataObject == null)
        {
            return string.Empty;
        }

        // These are declared outside the try so the finally can release them. IntPtr.Zero marks a
        // buffer that was never allocated.
        byte[]? keyBytes = null;
        IntPtr keyPtr = IntPtr.Zero;
        IntPtr srcPtr = IntPtr.Zero;
        IntPtr outputPtr = IntPtr.Zero;
        try
        {
            // Step 1 & 2: serialize then hash
            byte[] serializedBytes = SerializationHelper.SerializeObjectToByteArray(dataObject);
            byte[] sha256Hash = HashingHelper.ComputeSHA256(serializedBytes);

            // Step 3: allocate unmanaged memory for the hash and the output
            srcPtr = Marshal.AllocHGlobal(sha256Hash.Length);
            int outBufSize = sha256Hash.Length * 2;
            if (outBufSize < BUFFER_SIZE) outBufSize = BUFFER_SIZE;

            outputPtr = Marshal.AllocHGlobal(outBufSize);

            Marshal.Copy(sha256Hash, 0, srcPtr, sha256Hash.Length);

            if (!string.IsNullOrEmpty(encryptionKey))
            {
                // The trailing \0 makes the key a null-terminated string in unmanaged memory. A
                // null or empty key leaves keyPtr as IntPtr.Zero for the native call.
                keyBytes = Encoding.UTF8.GetBytes(encryptionKey + "\0");
                keyPtr = Marshal.AllocHGlobal(keyBytes.Length);
                Marshal.Copy(keyBytes, 0, keyPtr, keyBytes.Length);
            }

            // Step 4: call native function
            int result = EncryptData(srcPtr, sha256Hash.Length, outputPtr, outBufSize, keyPtr);

            // Only a positive result is treated as the output length. Zero or a negative error
            // code is logged and falls through to the empty-string return.
            if (result > 0)
            {
                byte[] outputBytes = new byte[result];
                Marshal.Copy(outputPtr, outputBytes, 0, result);
                return Convert.ToBase64String(outputBytes);
            }
            else
            {
                __Logger.Log($"Encryption failed with error code: {result}");
            }
        }
        catch (Exception ex)
        {
            __Logger.Log($"Can't serialize object. Error => {ex}");
        }
        finally
        {
            Marshal.FreeHGlobal(srcPtr);
            Marshal.FreeHGlobal(outputPtr);
            if (keyPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(keyPtr);
            }
            if (keyBytes != null)
            {
                // Zeroes the managed copy of the key bytes once the native call no longer needs
                // them.
                Array.Clear(keyBytes, 0, keyBytes.Length);
            }
        }

        return string.Empty;
    }
}
