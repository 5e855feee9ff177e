/*
 * Checks a password against a 32-character cap and then the space-to-tilde character range,
 * returning the first problem found; a null or empty password passes.
 */
using System;
using System.Linq;

namespace SelmeZa.Common.Helpers;

public static class AtaPasswordRule
{
    public const int MAX_LENGTH = 32;
    private const char FIRST_PRINTABLE = ' ';
    private const char LAST_PRINTABLE = '~';

    public static AtaPasswordProblem Check(string password)
    {
        if (String.IsNullOrEmpty(password)) return AtaPasswordProblem.None;
        if (password.Length > MAX_LENGTH) return AtaPasswordProblem.TooLong;
        // Tabs, newlines and any non-ASCII letter fall outside this range.
        if (!password.All(character => character >= FIRST_PRINTABLE && character <= LAST_PRINTABLE)) return AtaPasswordProblem.NotAscii;
        return AtaPasswordProblem.None;
    }

    public static bool IsValid(string password) => Check(password) == AtaPasswordProblem.None;
}
