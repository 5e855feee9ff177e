/*
 * Asks the Windows WinTrust API whether a file's embedded signature verifies and, only when it
 * does, returns the signing certificate; every other outcome, including a non-Windows host, a
 * missing file or an exception, yields null. GetVerifiedSignerCertificate marshals the path and
 * two native structs into unmanaged memory, runs a verify call that leaves state data behind, and
 * reads the signer certificate from that state. It then calls WinVerifyTrust again to close the
 * state before freeing the memory.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using SelmeZa.Common.Extensions;

namespace SelmeZa.Common.Helpers;

public static class WinTrustVerifier
{
    /// <summary>
    /// Values passed to WinVerifyTrust: no UI, no revocation checking, a file subject, and the
    /// verify and close state actions, used in that order.
    /// </summary>
    private const uint WTD_UI_NONE = 2;
    private const uint WTD_REVOKE_NONE = 0;
    private const uint WTD_CHOICE_FILE = 1;
    private const uint WTD_STATEACTION_VERIFY = 1;
    private const uint WTD_STATEACTION_CLOSE = 2;
    private const uint WTD_SAFER_FLAG = 0x00000100;

    /// <summary>
    /// WinVerifyTrust reports success as zero; any other return value is treated as not verified.
    /// </summary>
    private const int TRUST_SUCCESS = 0;

    private static readonly Guid GenericVerifyV2 = new("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

    [DllImport("wintrust.dll", ExactSpelling = true)]
    private static extern int WinVerifyTrust(IntPtr hwnd, in Guid pgActionID, IntPtr pWVTData);

    [DllImport("wintrust.dll", ExactSpelling = true)]
    private static extern IntPtr WTHelperProvDataFromStateData(IntPtr hStateData);

    [DllImport("wintrust.dll", ExactSpelling = true)]
    private static extern IntPtr WTHelperGetProvSignerFromChain(
        IntPtr pProvData, uint idxSigner, int fCounterSigner, uint idxCounterSigner);

    [DllImport("wintrust.dll", ExactSpelling = true)]
    private static extern IntPtr WTHelperGetProvCertFromChain(IntPtr pSgnr, uint idxCert);

    /// <summary>
    /// These structs are copied to and from native memory, so field order and types must match the
    /// native layout; CbStruct carries each struct's size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct WinTrustFileInfo
    {
        public uint CbStruct;
        public IntPtr PcwszFilePath;
        public IntPtr HFile;
        public IntPtr PgKnownSubject;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct WinTrustData
    {
        public uint CbStruct;
        public IntPtr PPolicyCallbackData;
        public IntPtr PSipClientData;
        public uint DwUiChoice;
        public uint FdwRevocationChecks;
        public uint DwUnionChoice;
        public IntPtr PFile;
        public uint DwStateAction;
        public IntPtr HWvtStateData;
        public IntPtr PwszUrlReference;
        public uint DwProvFlags;
        public uint DwUiContext;
        public IntPtr PSignatureSettings;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct CryptProviderCert
    {
        public uint CbStruct;
        public IntPtr PCert;
    }

    public static X509Certificate2? GetVerifiedSignerCertificate(string filePath)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || filePath.IsEmpty() || !File.Exists(filePath))
        {
            return null;
        }

        // All pointers start at zero so the finally block frees only what was actually allocated,
        // even if an allocation throws midway.
        var filePathPointer = IntPtr.Zero;
        var fileInfoPointer = IntPtr.Zero;
        var verificationPointer = IntPtr.Zero;
        var verificationCreated = false;

        try
        {
            filePathPointer = Marshal.StringToHGlobalUni(filePath);

            var fileInfo = new WinTrustFileInfo
            {
                CbStruct = (uint)Marshal.SizeOf<WinTrustFileInfo>(),
                PcwszFilePath = filePathPointer
            };
            fileInfoPointer = Marshal.AllocHGlobal(Marshal.SizeOf<WinTrustFileInfo>());
            Marshal.StructureToPtr(fileInfo, fileInfoPointer, false);

            var trustData = new WinTrustData
            {
                CbStruct = (uint)Marshal.SizeOf<WinTrustData>(),
                DwUiChoice = WTD_UI_NONE,
                FdwRevocationChecks = WTD_REVOKE_NONE,
                DwUnionChoice = WTD_CHOICE_FILE,
                PFile = fileInfoPointer,
                DwStateAction = WTD_STATEACTION_VERIFY,
                DwProvFlags = WTD_SAFER_FLAG
            };

            verificationPointer = Marshal.AllocHGlobal(Marshal.SizeOf<WinTrustData>());
            Marshal.StructureToPtr(trustData, verificationPointer, false);

            // The verify action writes a state handle into the native copy of the struct, not into
            // the local trustData, which is why later steps read the struct back from
            // verificationPointer.
            var result = WinVerifyTrust(IntPtr.Zero, GenericVerifyV2, verificationPointer);
            // Set regardless of the result, because the state must be closed even when
            // verification fails.
            verificationCreated = true;
            return result == TRUST_SUCCESS ? GetSignerCertificate(verificationPointer) : null;
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            // Closing comes before the frees because CloseVerificationState reads and rewrites the
            // struct at verificationPointer.
            if (verificationCreated)
            {
                CloseVerificationState(verificationPointer);
            }

            if (filePathPointer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(filePathPointer);
            }

            if (fileInfoPointer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(fileInfoPointer);
            }

            if (verificationPointer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(verificationPointer);
            }
        }
    }

    /// <summary>
    /// Follows the state handle to provider data, then to the first primary signer (index 0, no
    /// countersigner), then to the first certificate of that signer's chain; any null step returns
    /// null.
    /// </summary>
    private static X509Certificate2? GetSignerCertificate(IntPtr trustDataPtr)
    {
        var trustData = Marshal.PtrToStructure<WinTrustData>(trustDataPtr);
        var providerData = WTHelperProvDataFromStateData(trustData.HWvtStateData);
        if (providerData == IntPtr.Zero)
        {
            return null;
        }

        var signerPointer = WTHelperGetProvSignerFromChain(providerData, 0, 0, 0);
        if (signerPointer == IntPtr.Zero)
        {
            return null;
        }

        var certPointer = WTHelperGetProvCertFromChain(signerPointer, 0);
        if (certPointer == IntPtr.Zero)
        {
            return null;
        }

        var providerCert = Marshal.PtrToStructure<CryptProviderCert>(certPointer);
        return providerCert.PCert != IntPtr.Zero ? new X509Certificate2(providerCert.PCert) : null;
    }

    /// <summary>
    /// Reads the struct back so the state handle from the verify call is kept, switches the action
    /// to close and calls WinVerifyTrust again to release that state; the return value is not
    /// checked.
    /// </summary>
    private static void CloseVerificationState(IntPtr trustDataPtr)
    {
        var trustData = Marshal.PtrToStructure<WinTrustData>(trustDataPtr);
        trustData.DwStateAction = WTD_STATEACTION_CLOSE;
        Marshal.StructureToPtr(trustData, trustDataPtr, false);
        WinVerifyTrust(IntPtr.Zero, GenericVerifyV2, trustDataPtr);
    }
}
