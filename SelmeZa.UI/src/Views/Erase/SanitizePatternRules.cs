using SelmeZa.Common;

namespace SelmeZa.UI.Views.Erase;

/// <summary>
/// Rules for the deterministic-sanitize pattern: at most eight hex digits,
/// full bytes only; anything else is discarded.
/// </summary>
public static class SanitizePatternRules
{
    public const int MAX_LENGTH = 8;

    /// <summary>
    /// Null stays null. Non-hex characters are dropped and the result is cut to eight digits; for
    /// example "12:ab-cd9f77" becomes "12abcd9f".
    /// </summary>
    public static string Normalize(string pattern)
    {
        if (pattern == null) return null;

        var accepted = pattern
            .Where(char.IsAsciiHexDigit)
            .Take(MAX_LENGTH);

        return new string(accepted.ToArray());
    }

    public static string ErrorOf(string pattern)
    {
        if (string.IsNullOrEmpty(pattern))
            return Str.Get("ErasePass_Error_Empty");

        // Only whole bytes are allowed: "abc" is rejected, "abcd" passes.
        if (pattern.Length % 2 != 0)
            return Str.Get("ErasePass_Error_OddLength");

        return null;
    }

    public static bool IsValid(string pattern) => ErrorOf(pattern) == null;
}
