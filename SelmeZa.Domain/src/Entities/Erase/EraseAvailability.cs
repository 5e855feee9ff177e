/*
 * Maps each erase mode to whether a drive supports it, and treats any mode missing from the map as
 * unsupported.
 */
using SelmeZa.Domain.Enums;

namespace SelmeZa.Domain.Entities.Erase;

public sealed record EraseAvailability(IReadOnlyDictionary<EraseMode, EraseModeSupport> Modes)
{
    public static EraseAvailability None { get; } = new(new Dictionary<EraseMode, EraseModeSupport>());

    /// <summary>
    /// A mode that is not in the map reports NotSupportedByDrive instead of throwing, so None
    /// answers every mode that way.
    /// </summary>
    public EraseModeSupport Of(EraseMode mode)
        => Modes.TryGetValue(mode, out EraseModeSupport support)
            ? support
            : EraseModeSupport.Unsupported(EraseUnavailableReason.NotSupportedByDrive);

    /// <summary>
    /// True if any one of the three sanitize modes is supported.
    /// </summary>
    public bool SupportsSanitize
        => Of(EraseMode.SanitizeBlock).IsSupported
           || Of(EraseMode.SanitizeCrypto).IsSupported
           || Of(EraseMode.SanitizeOverwrite).IsSupported;
}
