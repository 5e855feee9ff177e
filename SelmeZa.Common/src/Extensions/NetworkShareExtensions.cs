/*
 * Recognizes UNC-style network paths and shortens a path to its share root. GetShareRoot relies on
 * SplittedWinPath to separate the host or volume from the rest of the path. IsNetworkPath checks
 * for a leading double separator itself and excludes extended-length local drive paths.
 */
using SelmeZa.Common.Helpers;
using System;
using System.Buffers;

namespace SelmeZa.Common.Extensions;

public static class NetworkShareExtensions
{
    public static string GetShareRoot(string path)
    {
        if (path.IsEmpty())
            return path;

        SplittedWinPath result;
        // A path that cannot be parsed is returned unchanged, the same way as blank input.
        try
        {
            result = SplittedWinPath.FromFullPath(path);
        }
        catch (Exception)
        {
            return path;
        }

        // A one-character PathOnHost is treated as the root already and is appended whole.
        if (result.PathOnHost.Length == 1)
            return result.VolumeOrHost + result.PathOnHost;
        // The search starts at index 1 to skip a leading separator; for example, with PathOnHost
        // "\share\dir" it finds index 6, so "\share" is kept.
        var firstPathSeparatorIndex = result.PathOnHost.IndexOf(result.Separator, startIndex: 1);
        return firstPathSeparatorIndex >= 0
            ? result.VolumeOrHost + result.PathOnHost.Substring(0, firstPathSeparatorIndex)
            : result.VolumeOrHost + result.PathOnHost;
    }

    public static bool IsNetworkPath(string? path)
    {
        if (!path.HasText())
            return false;

        var chars = path.AsSpan();
        // The first two characters must be the same separator, so "\\host" passes while "\/host"
        // and "C:\" do not.
        if (chars.Length < 2 || !IsSeparator(chars[0]) || chars[0] != chars[1])
            return false;
        return !IsExtendedLocalPath(chars);
    }

    private static bool IsExtendedLocalPath(ReadOnlySpan<char> path)
    {
        // Matches prefixes such as "\\?\C:" or "\\.\C:", which name a local drive despite the
        // leading double separator.
        return path.Length > 5
               && path[2] is '?' or '.'
               && IsSeparator(path[3])
               && char.IsAsciiLetter(path[4])
               && path[5] == ':';
    }

    private static bool IsSeparator(char c) => __PathSeparators.Contains(c);

    /// <summary>
    /// Backslash and forward slash both count as separators.
    /// </summary>
    private static readonly SearchValues<char> __PathSeparators = SearchValues.Create("\\/");
}
