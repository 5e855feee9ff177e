/*
 * Builds the ordered list of erase passes from the erase settings. With no numbered patterns it
 * makes one pass from '--pattern', or "00" when that is absent. Otherwise it validates each
 * numbered pass, rejects a mix with '--pattern', requires numbering without gaps, sorts the passes
 * by number and appends a verify pass if requested. Failures come back as an invalid plan carrying
 * a message rather than as exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;

namespace SelmeZa.CLI.Interaction.Settings;

/// <summary>
/// The passes an erase run will make, in order. Verify, if asked, is the last pass.
/// </summary>
public sealed record ErasePassPlan
{
    /// <summary>
    /// Defaults to an empty array, so callers can enumerate Passes without a null check.
    /// </summary>
    public IReadOnlyList<ErasePass> Passes { get; init; } = System.Array.Empty<ErasePass>();
    public ErasePlanMode Mode { get; init; }

    /// <summary>Why the set of passes could not be built, or null when it could.</summary>
    public string? Error { get; init; }

    public bool IsValid => Error is null;

    /// <summary>
    /// Half the widest pattern.
    /// </summary>
    public int LongestPatternInBytes
        => Passes.Where(p => p.Pattern is not null).Select(p => p.Pattern!.Length).DefaultIfEmpty(0).Max() / 2;

    /// <summary>
    /// No Error is set, so the resulting plan is valid.
    /// </summary>
    public static ErasePassPlan Of(IReadOnlyList<ErasePass> passes, ErasePlanMode mode)
        => new() { Passes = passes, Mode = mode };

    public static ErasePassPlan Invalid(string error)
        => new() { Passes = System.Array.Empty<ErasePass>(), Error = error };
}

public static class ErasePassPlanParser
{
    public static ErasePassPlan Parse(EraseCommandSettings settings)
    {
        // The property pattern matches both null and an empty array, so either one selects
        // single-pass mode.
        if (settings.NumberedPassPatterns is not { Length: > 0 })
        {
            var pass = ErasePass.Hex(settings.Pattern ?? "00");
            return ErasePassPlan.Of([pass], ErasePlanMode.SinglePass);
        }

        if (settings.Pattern != null)
        {
            // '--pattern' with '--patternN' is a conflict, not a choice.
            return ErasePassPlan.Invalid(Str.Get("CLI_Erase_PassesWithSinglePattern",
                EraseOptionCompatibility.DisplayFlag(
                    EraseOptionCompatibility.RuleOf(EraseOption.PassPatterns), settings),
                EraseOptionCompatibility.DisplayFlag(
                    EraseOptionCompatibility.RuleOf(EraseOption.Pattern), settings)));
        }

        // Keying by pass number lets duplicates be caught on insert and lets the original order be
        // restored later.
        var patternsByNumber = new Dictionary<int, string>();
        foreach (var numberedPass in settings.NumberedPassPatterns!)
        {
            var error = AddPass(patternsByNumber, numberedPass);
            if (error is not null)
                return ErasePassPlan.Invalid(error);
        }

        // Numbers are distinct and within 1..35, so a gap shows up as a missing key below Count.
        // For passes 1, 2 and 4, Count is 3 and number 3 is reported.
        for (var number = 1; number <= patternsByNumber.Count; number++)
        {
            if (!patternsByNumber.ContainsKey(number))
                return ErasePassPlan.Invalid(Str.Get("CLI_Erase_PassMissing", number));
        }

        // Arguments may arrive in any order; sorting by key makes pass 1 run first.
        var writePasses = patternsByNumber
            .OrderBy(pass => pass.Key)
            .Select(pass => ErasePass.Hex(pass.Value))
            .ToArray();

        return Build(writePasses, settings.IsVerify, ErasePlanMode.MultiPass);
    }

    private static string? AddPass(Dictionary<int, string> patternsByNumber, string numberedPass)
    {
        if (!ArgumentsExpander.TrySplitPass(numberedPass, out var rawNumber, out var pattern)
            || !int.TryParse(rawNumber, out var number)
            || number < 1
            || number > 35)
        {
            // When the split fails, the whole argument is echoed. Otherwise the flag is rebuilt
            // from its number, such as '--pattern7'.
            return Str.Get("CLI_Erase_PassNumberInvalid", 35, rawNumber == null ? numberedPass : $"--pattern{rawNumber}");
        }

        if (patternsByNumber.ContainsKey(number))
            return Str.Get("CLI_Erase_PassDuplicated", number);

        if (pattern.IsEmpty())
            return Str.Get("CLI_Erase_PassPatternEmpty", number);

        // Each byte takes two hex digits, so a pattern like 'ABC' is rejected.
        if ((pattern.Length & 1) == 1)
            return Str.Get("CLI_Erase_PassPatternIsOdd", number);

        if (!Helper.IsHex(pattern))
            return Str.Get("CLI_Erase_PassPatternInvalid", number);

        patternsByNumber.Add(number, pattern);
        return null;
    }

    private static ErasePassPlan Build(IReadOnlyList<ErasePass> writePasses, bool verify, ErasePlanMode mode)
    {
        // Verify is always the final pass, after every write pass.
        IReadOnlyList<ErasePass> passes = verify
            ? [.. writePasses, ErasePass.Verify()]
            : writePasses;

        return ErasePassPlan.Of(passes, mode);
    }
}
