using SelmeZa.Common;

namespace SelmeZa.UI.Controls.OverwritePasses;

/// <summary>
/// Validation rules for the pattern field of
/// <see cref="ErasePassViewModel"/>.
/// </summary>
public static class HexPatternRules
{
    /// <summary>
    /// Checks the pattern and returns <c>null</c>, if valid, or else
    /// an error message.
    /// </summary>
    public static string? ErrorOf(string? pattern, int maxLength)
    {
        // Null and empty are checked first, so the later checks always get a non-empty string.
        if (string.IsNullOrEmpty(pattern))
            return Str.Get("ErasePass_Error_Empty");
        if (!Helper.IsHex(pattern))
            return Str.Get("ErasePass_Error_NotHex");
        // Non-hex input is reported before length, so an over-long invalid string shows the hex
        // error.
        if (pattern.Length > maxLength)
            return Str.Get("ErasePass_Error_TooLong", maxLength);
        // Each byte needs two hex digits, so "ABC" is rejected.
        if (pattern.Length % 2 != 0)
            return Str.Get("ErasePass_Error_OddLength");
        return null;
    }
}
