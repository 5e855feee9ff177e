namespace SelmeZa.CLI.Interaction;

/// <summary>
/// Pre-parses raw console arguments into the canonical form Spectre.Console.Cli expects.
/// Rewrites numbered erase pass options into <c>--pass_pattern N:PATTERN</c> pairs
/// so they can bind to a single repeatable option. Does not touch quoting.
/// </summary>
public static class ArgumentsExpander
{
    public const char NUMBER_SEPARATOR = ':';

    /// <summary>
    /// Merges numbered erase pass options into <c>--pass_pattern N:PATTERN</c> pairs.
    /// Rewritten forms:
    /// <c>-p0:7FCC3E34</c>, <c>-p0=7FCC3E34</c>, <c>--pattern1=D34D</c>, <c>--pattern2 DBDB</c>, <c>-p3 FF</c>.
    /// All other arguments are left unchanged.
    /// </summary>
    public static string[] Expand(string[] arguments)
    {
        // A null or empty array is returned as it is, not as a new array.
        if (arguments is null || arguments.Length <= 0)
            return arguments;

        // Quick check: is the subcommand "erase"?
        if (!"erase".Equals(arguments[0], StringComparison.OrdinalIgnoreCase))
            return arguments;

        return ExpandErasePasses(arguments);
    }

    /// <summary>
    /// Splits a numbered pass argument (e.g. <c>"2:FFFFFF"</c>) on the first colon.
    /// </summary>
    public static bool TrySplitPass(string? numberedPass, out string? number, out string? pattern)
    {
        number = null;
        pattern = null;

        if (numberedPass is null)
            return false;

        // Only the first colon splits, so "2:AA:BB" gives number "2" and pattern "AA:BB"; an input
        // without a colon yields two nulls.
        int separatorIndex = numberedPass.IndexOf(NUMBER_SEPARATOR);

        if (separatorIndex < 0)
            return false;

        number = numberedPass[..separatorIndex];
        pattern = numberedPass[(separatorIndex + 1)..];

        return true;
    }

    private static string[] ExpandErasePasses(string[] arguments)
    {
        List<string> expanded = new List<string>(arguments.Length);

        for (int i = 0; i < arguments.Length; i++)
        {
            if (!TryParseNumberedPass(arguments[i], out string? number, out string? pattern))
            {
                expanded.Add(arguments[i]);
                continue;
            }

            // For the space form "-p3 FF" the next argument is taken as the pattern unless it
            // begins with '-'; if it does, or there is no next argument, the pattern stays null
            // and "3:" is emitted.
            if (pattern is null && i + 1 < arguments.Length && !IsOption(arguments[i + 1]))
                pattern = arguments[++i];

            expanded.Add("--pass_pattern");
            // Example: "--pattern2 DBDB" becomes "--pass_pattern" followed by "2:DBDB".
            expanded.Add($"{number}:{pattern}");
        }

        return expanded.ToArray();
    }

    private static bool TryParseNumberedPass(
        string argument,
        out string? number,
        out string? pattern)
    {
        // The first '=' or ':' ends the option name, so "-p0=7FCC" and "-p0:7FCC" both give number
        // "0" and pattern "7FCC".
        int separatorIndex = argument.IndexOfAny(ValueSeparators);
        string optionName = separatorIndex < 0 ? argument : argument[..separatorIndex];

        if (!TryGetPassNumber(optionName, out number))
        {
            pattern = null;
            return false;
        }

        pattern = separatorIndex < 0 ? null : argument[(separatorIndex + 1)..];

        return true;
    }

    private static bool TryGetPassNumber(string optionName, out string? number)
    {
        number = null;

        // "--pattern" is tested before "-p" so that a long option is never read as a short one;
        // both matches are case-sensitive.
        string? argument = optionName.StartsWith("--pattern", StringComparison.Ordinal)
            ? "--pattern"
            : optionName.StartsWith("-p", StringComparison.Ordinal)
                ? "-p"
                : null;
        if (argument is null)
            return false;

        string passNumber = optionName[argument.Length..];

        // The suffix must be made of ASCII digits only, so "-p" alone, "--pass_pattern" or "-px"
        // are not pass options and are left as they are.
        if (passNumber.Length == 0 || !passNumber.All(char.IsAsciiDigit))
            return false;

        number = passNumber;

        return true;
    }

    private static bool IsOption(string argument) => argument.StartsWith('-');

    private static readonly char[] ValueSeparators = ['=', NUMBER_SEPARATOR];
}
