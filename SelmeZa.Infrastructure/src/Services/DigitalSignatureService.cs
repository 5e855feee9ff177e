/*
 * Exposes the static DigitalSignatureChecker through the IDigitalSignatureService interface,
 * passing the file path and expected publisher straight through.
 */
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Interfaces;

namespace SelmeZa.Infrastructure.Services;

public class DigitalSignatureService : IDigitalSignatureService
{
    public bool IsExecutableSigned(string filePath, string publisher)
    {
        return DigitalSignatureChecker.IsExecutableSigned(filePath, publisher);
    }
}
