using System.Collections.Frozen;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;

namespace SelmeZa.Infrastructure.Services.Devices.Erase;

/// <summary>
/// Builds the per-mode erase availability shown to users; every result covers all EraseMode values
/// except Auto, with None always supported and not needing WinPE.
/// </summary>
internal static class EraseAvailabilityBuilder
{
    private static readonly (SanitizeCapabilities Flag, EraseMode Mode)[] __SanitizeModes =
    [
        (SanitizeCapabilities.Block, EraseMode.Block),
        (SanitizeCapabilities.Overwrite, EraseMode.Overwrite),
        (SanitizeCapabilities.Crypto, EraseMode.Crypto),
    ];

    /// <summary>
    /// Used when no route or access could be found: every mode except None reads as
    /// DriveUnreachable.
    /// </summary>
    public static EraseAvailability Unknown() =>
        Create(
            EraseModeSupport.Unsupported(EraseUnavailableReason.DriveUnreachable),
            new Dictionary<EraseMode, EraseModeSupport>()
        );

    public static IReadOnlySet<EraseMode> NvmeModes(SanitizeCapabilities capabilities)
    {
        var modes = SanitizeModes(capabilities);
        // CryptoFormat is added only when Format is also present, so a CryptoFormat flag alone
        // yields no format modes.
        if (capabilities.HasFlag(SanitizeCapabilities.Format))
        {
            modes.Add(EraseMode.Format);
            if (capabilities.HasFlag(SanitizeCapabilities.CryptoFormat))
                modes.Add(EraseMode.CryptoFormat);
        }

        return modes.ToFrozenSet();
    }

    public static IReadOnlySet<EraseMode> SataModes(
        SanitizeCapabilities capabilities,
        AtaSecuritySupport security
    )
    {
        var modes = SanitizeModes(capabilities);
        if (security.Supported)
        {
            modes.Add(EraseMode.SecurityErase);
            if (security.EnhancedSupported)
                modes.Add(EraseMode.SecurityEraseEnhanced);
        }

        return modes.ToFrozenSet();
    }

    /// <summary>
    /// Block and Overwrite never need WinPE on NVMe; Crypto and both format modes follow the admin
    /// route's WinPE requirement.
    /// </summary>
    public static EraseAvailability ForNvme(
        IReadOnlySet<EraseMode> supported,
        bool adminRequiresWinPe
    ) =>
        Create(
            EraseModeSupport.Unsupported(EraseUnavailableReason.NotSupportedByDrive),
            new Dictionary<EraseMode, EraseModeSupport>
            {
                [EraseMode.Block] = Supports(supported.Contains(EraseMode.Block), false),
                [EraseMode.Overwrite] = Supports(
                    supported.Contains(EraseMode.Overwrite),
                    false
                ),
                [EraseMode.Crypto] = Supports(
                    supported.Contains(EraseMode.Crypto),
                    adminRequiresWinPe
                ),
                [EraseMode.Format] = Supports(
                    supported.Contains(EraseMode.Format),
                    adminRequiresWinPe
                ),
                [EraseMode.CryptoFormat] = Supports(
                    supported.Contains(EraseMode.CryptoFormat),
                    adminRequiresWinPe
                ),
            }
        );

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
                [EraseMode.Block] = Supports(
                    supported.Contains(EraseMode.Block),
                    sanitizeRequiresWinPe
                ),
                [EraseMode.Overwrite] = Supports(
                    supported.Contains(EraseMode.Overwrite),
                    sanitizeRequiresWinPe
                ),
                [EraseMode.Crypto] = Supports(
                    supported.Contains(EraseMode.Crypto),
                    sanitizeRequiresWinPe
                ),
                [EraseMode.SecurityErase] = SupportsSecurity(
                    supported.Contains(EraseMode.SecurityErase),
                    securityRequiresWinPe,
                    isOverUsb
                ),
                [EraseMode.SecurityEraseEnhanced] = SupportsSecurity(
                    supported.Contains(EraseMode.SecurityEraseEnhanced),
                    securityRequiresWinPe,
                    isOverUsb
                ),
            }
        );

    /// <summary>
    /// Every mode the drive reports, except None and Auto, is marked as needing permission; modes
    /// it lacks fall back to NotSupportedByDrive.
    /// </summary>
    public static EraseAvailability ForBlockedBridge(IReadOnlySet<EraseMode> supported) =>
        Create(
            EraseModeSupport.Unsupported(EraseUnavailableReason.NotSupportedByDrive),
            supported
                .Where(it => it is not EraseMode.None and not EraseMode.Auto)
                .ToDictionary(
                    it => it,
                    _ => EraseModeSupport.Unsupported(EraseUnavailableReason.PermissionRequired)
                )
        );

    private static HashSet<EraseMode> SanitizeModes(SanitizeCapabilities capabilities) =>
        __SanitizeModes.Where(it => capabilities.HasFlag(it.Flag)).Select(it => it.Mode).ToHashSet();

    /// <summary>
    /// Fills in each mode the caller did not set with the fallback, so callers only list the modes
    /// their bus can offer. TryAdd keeps entries the caller already set. Auto is never given an
    /// entry.
    /// </summary>
    private static EraseAvailability Create(
        EraseModeSupport otherwise,
        Dictionary<EraseMode, EraseModeSupport> modes
    )
    {
        foreach (var mode in Enum.GetValues<EraseMode>().Where(it => it is not EraseMode.Auto))
            modes.TryAdd(
                mode,
                mode is EraseMode.None ? EraseModeSupport.Supported(false) : otherwise
            );
        return new EraseAvailability(modes);
    }

    /// <summary>
    /// Order matters here: an unsupported drive reports NotSupportedByDrive even when the access
    /// check failed. A null requiresWinPe means the route could not be probed, so the mode is
    /// reported as needing permission.
    /// </summary>
    private static EraseModeSupport Supports(bool supported, bool? requiresWinPe) =>
        !supported ? EraseModeSupport.Unsupported(EraseUnavailableReason.NotSupportedByDrive)
        : requiresWinPe is not { } required ?
            EraseModeSupport.Unsupported(EraseUnavailableReason.PermissionRequired)
        :
            EraseModeSupport.Supported(required);

    /// <summary>
    /// SECURITY ERASE behind a USB bridge is reported as blocked by the bridge whatever the WinPE
    /// probe says, but only when the drive itself supports it.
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
