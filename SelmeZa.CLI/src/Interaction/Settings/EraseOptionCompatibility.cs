using System.Collections.Generic;
using System.Linq;
using SelmeZa.Common;
using SelmeZa.Common.Extensions;

namespace SelmeZa.CLI.Interaction.Settings;

public sealed record EraseOptionRule(
    EraseOption Option,
    string Flag,
    string? ShortFlag,
    IReadOnlyCollection<string> Modes,
    System.Func<EraseCommandSettings, bool> IsSpecified);

public sealed record EraseOptionConflict(
    EraseOption Option,
    IReadOnlyCollection<EraseOption> Excludes,
    string MessageKey);

public sealed record EraseOptionRequirement(
    EraseOption Option,
    EraseOption Requires,
    string MessageKey);

/// <summary>
/// Known incompatibilities between the erase command's options.
/// </summary>
public static class EraseOptionCompatibility
{
    public const int SANITIZE_PATTERN_MAX_BYTES = 4;
    private static readonly string[] __OverwriteOnly = ["overwrite"];

    /// <summary>
    /// Throws unless exactly one rule exists for the option, so every EraseOption that is looked up
    /// needs one entry in Rules.
    /// </summary>
    public static EraseOptionRule RuleOf(EraseOption option)
        => Rules.Single(r => r.Option == option);

    /// <summary>
    /// The name the user actually typed. The short and long names both exist;
    /// naming the other one in a conflict message sends the user looking for a
    /// flag they never used.
    /// </summary>
    public static string DisplayFlag(EraseOptionRule rule, EraseCommandSettings settings)
        => settings.Arguments?
               .Where(a => a.StartsWith('-'))
               .Select(GetOptionName)
               .FirstOrDefault(name => name == rule.Flag || name == rule.ShortFlag)
           ?? rule.Flag;

    private static string GetOptionName(string argument)
    {
        // Both '=' and ':' end the name, so '--byte_offset=4K' and '-b:4K' reduce to
        // '--byte_offset' and '-b'.
        int separator = argument.IndexOfAny(['=', ':']);
        // A missing value, such as '--pattern', has no separator but is still
        // the option the user typed.
        return separator < 0 ? argument : argument[..separator];
    }

    /// <summary>
    /// Yields in the order of Rules, not the order the user typed the options.
    /// </summary>
    public static IEnumerable<EraseOptionRule> Specified(EraseCommandSettings settings)
        => Rules.Where(r => r.IsSpecified(settings));

    /// <summary>
    /// Modes lists the erase modes each option applies to; Format and Mount apply to every mode.
    /// </summary>
    public static IReadOnlyList<EraseOptionRule> Rules { get; } =
    [
        new(EraseOption.Pattern, "--pattern", "-p",
            ["overwrite", "sanitize_overwrite"],
            s => s.Pattern != null),

        new(EraseOption.PassPatterns, "--patternN", "-pN",
            __OverwriteOnly,
            s => s.NumberedPassPatterns is { Length: > 0 }),

        new(EraseOption.Verify, "--verify", null,
            __OverwriteOnly,
            s => s.IsVerify),

        new(EraseOption.ByteOffset, "--byte_offset", "-b",
            __OverwriteOnly,
            s => IsNonZeroSize(s.ByteOffset)),

        new(EraseOption.ByteCount, "--byte_count", "-c",
            __OverwriteOnly,
            s => s.ByteCount != null),

        new(EraseOption.Format, "--format", "-f",
            EraseModeParser.All,
            s => !s.FileSystemAfterErase.IsEmpty()),

        new(EraseOption.Mount, "--mount", "-m",
            EraseModeParser.All,
            s => s.IsMount),
    ];

    /// <summary>
    /// Each entry rejects Option when any of its Excludes is also specified; MessageKey names the
    /// text shown.
    /// </summary>
    public static IReadOnlyList<EraseOptionConflict> Conflicts { get; } =
    [
        new(EraseOption.Format, [EraseOption.ByteOffset, EraseOption.ByteCount],
            "CLI_Erase_FormatWithRange"),
    ];

    /// <summary>
    /// Each entry rejects Option when Requires is not also specified.
    /// </summary>
    public static IReadOnlyList<EraseOptionRequirement> Requirements { get; } =
    [
        new(EraseOption.Verify, EraseOption.PassPatterns,
            "CLI_Erase_VerifyRequiresPasses"),
    ];

    /// <summary>
    /// Zero is the default offset and therefore not a conflicting specification.
    /// A size that cannot be read counts as specified.
    /// </summary>
    private static bool IsNonZeroSize(string size)
    {
        // Any exception from parsing counts as specified, so an unreadable offset still trips the
        // range conflict with Format.
        try
        {
            return SizeHelper.GetByteSize(size) != 0;
        }
        catch
        {
            return true;
        }
    }
}
