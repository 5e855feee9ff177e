/*
 * Says whether one erase mode is usable, the reason if it is not, and whether it needs WinPE.
 */
using SelmeZa.Domain.Enums;

namespace SelmeZa.Domain.Entities.Erase;

public readonly record struct EraseModeSupport(bool IsSupported, EraseUnavailableReason Reason, bool RequiresWinPe)
{
    public static EraseModeSupport Supported(bool requiresWinPe = false)
        => new(true, EraseUnavailableReason.None, requiresWinPe);

    /// <summary>
    /// An unsupported mode never reports a WinPE requirement.
    /// </summary>
    public static EraseModeSupport Unsupported(EraseUnavailableReason reason)
        => new(false, reason, false);
}
