using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Enums;

namespace SelmeZa.Common.Interfaces.Devices.Erase.Sanitize;

public interface ISanitizeDrive : IEraseDrive
{
    /// <summary>
    /// When false, progress from GetStatus cannot be relied on for a percentage.
    /// </summary>
    bool IsProgressKnown { get; }

    /// <summary>
    /// Overwrite pattern is unused with Sanitize action = Block Erase.
    /// </summary>
    SanitizeResult StartSanitize(SanitizeAction action, string overwritePattern);

    SanitizeStatus GetStatus();

    /// <summary>
    /// Clears any sticky failure state on this drive before retrying a sanitize.
    /// </summary>
    void ClearFailureState();
}
