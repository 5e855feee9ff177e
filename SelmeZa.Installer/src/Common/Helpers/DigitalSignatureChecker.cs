/*
 * Treats a file as signed only when WinTrustVerifier returns a signer certificate whose simple
 * subject name matches the publisher ordinally, so even a case difference fails.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace SelmeZa.Common.Helpers
{
    public static class DigitalSignatureChecker
    {
        public static bool IsExecutableSigned(string filePath, string publisher)
        {
            using X509Certificate2 cert = WinTrustVerifier.GetVerifiedSignerCertificate(filePath);

            if (cert == null)
                return false;

            return String.Equals(cert.GetNameInfo(X509NameType.SimpleName, forIssuer: false), publisher, StringComparison.Ordinal);
        }
    }
}
