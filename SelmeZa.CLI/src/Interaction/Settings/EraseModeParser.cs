/*
 * Maps erase mode names from the command line to EraseMode values, ignoring case. The same
 * constants also label the modes in the help screen, so renaming one changes both parsing and help
 * text. IsSupported rejects empty input before the lookup. GetName and Resolve both fall back to
 * overwrite for empty input, and Resolve also does so for names it does not recognize.
 */
using SelmeZa.Common.Extensions;
using SelmeZa.Domain.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelmeZa.CLI.Interaction.Settings;

public static class EraseModeParser
{
    public const string OVERWRITE = "overwrite";
    public const string SANITIZE_BLOCK = "sanitize_block";
    public const string SANITIZE_CRYPTO = "sanitize_crypto";
    public const string SANITIZE_OVERWRITE = "sanitize_overwrite";
    public const string FORMAT_NVM = "format_nvm";
    public const string FORMAT_NVM_CRYPTO = "format_nvm_crypto";
    public const string SECURE_ERASE = "secure_erase";
    public const string SECURE_ERASE_ENHANCED = "secure_erase_enhanced";

    private static readonly Dictionary<string, EraseMode> __Modes = new(StringComparer.OrdinalIgnoreCase)
    {
        { OVERWRITE, EraseMode.Overwrite },
        { FORMAT_NVM, EraseMode.FormatNvm },
        { FORMAT_NVM_CRYPTO, EraseMode.FormatNvmCrypto },
        { SECURE_ERASE, EraseMode.SecureErase },
        { SECURE_ERASE_ENHANCED, EraseMode.SecureEraseEnhanced },
        { SANITIZE_BLOCK, EraseMode.SanitizeBlock },
        { SANITIZE_CRYPTO, EraseMode.SanitizeCrypto },
        { SANITIZE_OVERWRITE, EraseMode.SanitizeOverwrite },
    };

    /// <summary>
    /// Exposes the dictionary keys, which keep the constants' lowercase spelling however the caller
    /// typed the mode.
    /// </summary>
    public static IReadOnlyCollection<string> All
    {
        get => __Modes.Keys;
    }

    public static string Names
    {
        get => string.Join(", ", All);
    }

    public static bool IsSupported(string mode)
    {
        return !mode.IsEmpty() && __Modes.ContainsKey(mode);
    }

    public static string GetName(string mode)
    {
        // Returns the canonical spelling for a known name, so "Sanitize_Crypto" gives
        // "sanitize_crypto".
        return mode.IsEmpty() ? OVERWRITE : All.FirstOrDefault(name => name.Equals(mode, StringComparison.OrdinalIgnoreCase))!;
    }

    public static EraseMode Resolve(string mode)
    {
        // Resolve("FORMAT_NVM") gives FormatNvm through the case-insensitive lookup, while an
        // unknown name such as "wipe" gives Overwrite.
        return !IsSupported(mode) ? EraseMode.Overwrite : __Modes[mode];
    }
}
