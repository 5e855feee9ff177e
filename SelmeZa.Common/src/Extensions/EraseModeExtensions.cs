/*
 * Sorts erase modes into families (sanitize, format NVM, secure erase, overwrite), maps each mode
 * to the lower-level mode or action it uses, and builds localized display names. IsFormatNvm and
 * IsSecureErase are derived from the To* mappers, so adding a case to a mapper also changes the
 * family of that mode. GetName joins a family label with a detail label taken from whichever
 * mapper returns a value. All labels are resource keys resolved with Str.Get.
 */
using SelmeZa.Domain.Enums;
using Serilog;
using System.Collections.Generic;

namespace SelmeZa.Common.Extensions;

public static class EraseModeExtensions
{
    /// <summary>
    /// Family label first, detail in parentheses; for example, labels A and B give "A (B)".
    /// </summary>
    private const string FAMILY_DETAIL_FORMAT = "{0} ({1})";

    /// <summary>
    /// Resource keys used by GetName(SanitizeAction); an action missing from this table gets an
    /// empty name and a logged warning.
    /// </summary>
    private static readonly Dictionary<SanitizeAction, string> __ActionNames = new()
    {
        { SanitizeAction.BlockErase, "EraseMode_BlockErase" },
        { SanitizeAction.CryptoErase, "EraseMode_CryptoErase" },
        { SanitizeAction.Overwrite, "DriveDetails_Overwrite" }
    };

    public static bool IsOverwrite(this EraseMode mode)
    {
        return mode == EraseMode.Overwrite;
    }

    public static bool IsSanitize(this EraseMode mode)
    {
        // SanitizeUnknown counts as sanitize but has no SanitizeAction mapping, so GetName
        // shows only the family for it.
        return mode is EraseMode.SanitizeBlock or EraseMode.SanitizeCrypto or EraseMode.SanitizeOverwrite or EraseMode.SanitizeUnknown;
    }

    public static bool IsFormatNvm(this EraseMode mode)
    {
        // True exactly for the two modes that ToFormatNvmMode maps: FormatNvm and FormatNvmCrypto.
        return mode.ToFormatNvmMode() != null;
    }

    public static bool IsSecureErase(this EraseMode mode)
    {
        // True exactly for SecureErase and SecureEraseEnhanced, the two modes that
        // ToSecureEraseMode maps.
        return mode.ToSecureEraseMode() != null;
    }

    public static bool IsCryptoErase(this EraseMode mode)
    {
        // Crypto erase spans two families, sanitize and format NVM.
        return mode is EraseMode.SanitizeCrypto or EraseMode.FormatNvmCrypto;
    }

    /// <summary>
    /// Only overwrite may be interrupted; every other mode reports None.
    /// </summary>
    public static EraseInterruption GetInterruption(this EraseMode mode)
    {
        return mode.IsOverwrite() ? EraseInterruption.Pause : EraseInterruption.None;
    }

    public static SanitizeAction? ToSanitizeAction(this EraseMode mode)
    {
        // SanitizeUnknown and every non-sanitize mode return null.
        return mode switch
        {
            EraseMode.SanitizeBlock => SanitizeAction.BlockErase,
            EraseMode.SanitizeCrypto => SanitizeAction.CryptoErase,
            EraseMode.SanitizeOverwrite => SanitizeAction.Overwrite,
            _ => null
        };
    }

    public static FormatNvmMode? ToFormatNvmMode(this EraseMode mode)
    {
        return mode switch
        {
            EraseMode.FormatNvm => FormatNvmMode.UserDataErase,
            EraseMode.FormatNvmCrypto => FormatNvmMode.CryptoErase,
            _ => null
        };
    }

    public static SecureEraseMode? ToSecureEraseMode(this EraseMode mode)
    {
        return mode switch
        {
            EraseMode.SecureErase => SecureEraseMode.Normal,
            EraseMode.SecureEraseEnhanced => SecureEraseMode.Enhanced,
            _ => null
        };
    }

    public static string GetName(this EraseMode mode, DeviceType deviceType = DeviceType.Unknown)
    {
        // Families are checked in the order sanitize, format NVM, secure erase; any other mode,
        // Overwrite included, gets the overwrite label.
        var family = mode.IsSanitize()
            ? Str.Get("EraseMode_Sanitize")
            : mode.IsFormatNvm()
                ? Str.Get("EraseMode_FormatNvm")
                : mode.IsSecureErase()
                    ? Str.Get("EraseMode_SecureErase")
                    : Str.Get("EraseMode_Overwrite");
        // No mode is mapped by more than one of the three mappers, so the ?? chain picks the
        // detail belonging to the family found above; only the sanitize detail depends on the
        // device type.
        var detail = mode.ToSanitizeAction()?.GetName(deviceType)
            ?? mode.ToFormatNvmMode()?.GetName()
            ?? mode.ToSecureEraseMode()?.GetName();
        // Modes with no detail, such as Overwrite or SanitizeUnknown, show only the family label.
        return detail != null ? string.Format(FAMILY_DETAIL_FORMAT, family, detail) : family;
    }

    public static string GetName(this SecureEraseMode mode)
    {
        return Str.Get(mode == SecureEraseMode.Enhanced ? "SecureEraseMode_Enhanced" : "SecureEraseMode_Normal");
    }

    public static string GetName(this FormatNvmMode mode)
    {
        return Str.Get(mode == FormatNvmMode.CryptoErase ? "EraseMode_CryptographicErase" : "EraseMode_UserDataErase");
    }

    public static string GetName(this SanitizeAction action, DeviceType deviceType = DeviceType.Unknown)
    {
        // Embedded multimedia cards get their own label for crypto erase, and this check runs
        // before the table lookup.
        if (action == SanitizeAction.CryptoErase && deviceType == DeviceType.EmbeddedMultimediaCard)
            return Str.Get("EraseMode_CryptoScramble");

        if (__ActionNames.TryGetValue(action, out var name))
            return Str.Get(name);

        // An unmapped action is logged and given an empty name instead of throwing.
        Log.Logger.Warning("No display name for sanitize action => {Action}", action);
        return string.Empty;
    }
}
