/*
 * Turns a drive's sanitize capability flags and ATA security support into a set of erase modes,
 * then turns such a set into an EraseAvailability that gives every erase mode a support status.
 * The two mode-set builders share the flag-to-mode table. Each availability builder fills in only
 * the modes it decides about and hands the rest to Create, which fills the gaps. Overwrite is the
 * one mode Create marks supported by default, so it stays available whenever a builder leaves it
 * out.
 */
using System.Collections.Frozen;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;

namespace SelmeZa.Infrastructure.Services.Devices.Erase;

internal static class EraseAvailabilityBuilder
{
    /// <summary>
    /// Only the three sanitize flags are mapped here; FormatNvm and FormatCryptoErase are handled
    /// by NvmeModes itself.
    /// </summary>
    private static readonly (SanitizeCapabilities Flag, EraseMode Mode)[] __SanitizeModes =
    [
        (SanitizeCapabilities.BlockErase, EraseMode.SanitizeBlock),
        (SanitizeCapabilities.Overwrite, EraseMode.SanitizeOverwrite),
        (SanitizeCapabilities.CryptoErase, EraseMode.SanitizeCrypto),
    ];

    /// <summary>
    /// Used when the drive's route or access cannot be determined: every mode except Overwrite
    /// becomes Unreadable.
    /// </summary>
    public static EraseAvailability Unknown() =>
        Create(
            EraseModeSupport.Unsupported(EraseUnavailableReason.Unreadable),
            new Dictionary<EraseMode, EraseModeSupport>()
        );

    public static IReadOnlySet<EraseMode> NvmeModes(SanitizeCapabilities capabilities)
    {
        var modes = SanitizeModes(capabilities);
        // FormatNvmCrypto is nested, so it is added only alongside FormatNvm; flags
        // BlockErase|FormatCryptoErase without FormatNvm give just {SanitizeBlock}.
        if (capabilities.HasFlag(SanitizeCapabilities.FormatNvm))
        {
            modes.Add(EraseMode.FormatNvm);
            if (capabilities.HasFlag(SanitizeCapabilities.FormatCryptoErase))
                modes.Add(EraseMode.FormatNvmCrypto);
        }

        return modes.ToFrozenSet();
    }

    public static IReadOnlySet<EraseMode> SataModes(
        SanitizeCapabilities capabilities,
        AtaSecuritySupport security
    )
    {
        var modes = SanitizeModes(capabilities);
        // The enhanced variant depends on the base one, so EnhancedSupported alone adds nothing.
        if (security.Supported)
        {
            modes.Add(EraseMode.SecureErase);
            if (security.EnhancedSupported)
                modes.Add(EraseMode.SecureEraseEnhanced);
        }

        return modes.ToFrozenSet();
    }

    /// <summary>
    /// Block and overwrite sanitize are passed false, so they are offered whenever the drive lists
    /// them; the crypto and format modes take adminRequiresWinPe. ATA security modes are left to
    /// Create and come out NotSupportedByDrive.
    /// </summary>
    public static EraseAvailability ForNvme(
        IReadOnlySet<EraseMode> supported,
        bool adminRequiresWinPe
    ) =>
        Create(
            EraseModeSupport.Unsupported(EraseUnavailableReason.NotSupportedByDrive),
            new Dictionary<EraseMode, EraseModeSupport>
            {
                [EraseMode.SanitizeBlock] = Supports(supported.Contains(EraseMode.SanitizeBlock), false),
                [EraseMode.SanitizeOverwrite] = Supports(
                    supported.Contains(EraseMode.SanitizeOverwrite),
                    false
                ),
                [EraseMode.SanitizeCrypto] = Supports(
                    supported.Contains(EraseMode.SanitizeCrypto),
                    adminRequiresWinPe
                ),
                [EraseMode.FormatNvm] = Supports(
                    supported.Contains(EraseMode.FormatNvm),
                    adminRequiresWinPe
                ),
                [EraseMode.FormatNvmCrypto] = Supports(
                    supported.Contains(EraseMode.FormatNvmCrypto),
                    adminRequiresWinPe
                ),
            }
        );

    /// <summary>
    /// A null requirement means the matching access check returned nothing, which Supports turns
    /// into PermissionRequired for every listed mode of that command set. NVMe format modes are
    /// left to Create as NotSupportedByDrive.
    /// </summary>
    public static EraseAvailability ForSata(
        IReadOnlySet<EraseMode> supported,
        bool? sanitizeRequiresWinPe,
        bool? securityRequiresWinPe,
        bool isOverUsb
    ) =>
        Create(
            EraseModeSupport.Unsupported(EraseUnavailableReason.NotSupportedByDrive),
            new Dictionary<EraseMode, EraseModeSupport>
            {
                [EraseMode.SanitizeBlock] = Supports(
                    supported.Contains(EraseMode.SanitizeBlock),
                    sanitizeRequiresWinPe
                ),
                [EraseMode.SanitizeOverwrite] = Supports(
                    supported.Contains(EraseMode.SanitizeOverwrite),
                    sanitizeRequiresWinPe
                ),
                [EraseMode.SanitizeCrypto] = Supports(
                    supported.Contains(EraseMode.SanitizeCrypto),
                    sanitizeRequiresWinPe
                ),
                [EraseMode.SecureErase] = SupportsSecurity(
                    supported.Contains(EraseMode.SecureErase),
                    securityRequiresWinPe,
                    isOverUsb
                ),
                [EraseMode.SecureEraseEnhanced] = SupportsSecurity(
                    supported.Contains(EraseMode.SecureEraseEnhanced),
                    securityRequiresWinPe,
                    isOverUsb
                ),
            }
        );

    /// <summary>
    /// Every listed mode except Overwrite and SanitizeUnknown becomes PermissionRequired. Overwrite
    /// is excluded so Create still marks it supported, and unlisted modes become
    /// NotSupportedByDrive.
    /// </summary>
    public static EraseAvailability ForBlockedBridge(IReadOnlySet<EraseMode> supported) =>
        Create(
            EraseModeSupport.Unsupported(EraseUnavailableReason.NotSupportedByDrive),
            supported
                .Where(it => it is not EraseMode.Overwrite and not EraseMode.SanitizeUnknown)
                .ToDictionary(
                    it => it,
                    _ => EraseModeSupport.Unsupported(EraseUnavailableReason.PermissionRequired)
                )
        );

    private static HashSet<EraseMode> SanitizeModes(SanitizeCapabilities capabilities) =>
        __SanitizeModes.Where(it => capabilities.HasFlag(it.Flag)).Select(it => it.Mode).ToHashSet();

    private static EraseAvailability Create(
        EraseModeSupport otherwise,
        Dictionary<EraseMode, EraseModeSupport> modes
    )
    {
        // TryAdd keeps entries the caller already set, so the defaults only fill missing modes;
        // SanitizeUnknown never gets an entry.
        foreach (var mode in Enum.GetValues<EraseMode>().Where(it => it is not EraseMode.SanitizeUnknown))
            modes.TryAdd(
                mode,
                mode is EraseMode.Overwrite ? EraseModeSupport.Supported(false) : otherwise
            );
        return new EraseAvailability(modes);
    }

    /// <summary>
    /// Worked cases: (false, any) gives NotSupportedByDrive, (true, null) gives PermissionRequired,
    /// (true, true) gives Supported(true).
    /// </summary>
    private static EraseModeSupport Supports(bool supported, bool? requiresWinPe) =>
        !supported ? EraseModeSupport.Unsupported(EraseUnavailableReason.NotSupportedByDrive)
        : requiresWinPe is not { } required ?
            EraseModeSupport.Unsupported(EraseUnavailableReason.PermissionRequired)
        :
            EraseModeSupport.Supported(required);

    /// <summary>
    /// The USB check comes before the requirement check, so a listed security mode over USB is
    /// BlockedByBridge even when requiresWinPe is null; an unlisted one stays NotSupportedByDrive.
    /// </summary>
    private static EraseModeSupport SupportsSecurity(
        bool supported,
        bool? requiresWinPe,
        bool isOverUsb
    ) =>
        supported && isOverUsb
            ? EraseModeSupport.Unsupported(EraseUnavailableReason.BlockedByBridge)
        :
            Supports(supported, requiresWinPe);
}
