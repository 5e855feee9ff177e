/*
 * Small string and byte helpers for blank checks, splitting text into numbered chunks, lowercase
 * hex and guessing the directory separator of a path.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelmeZa.Common.Extensions;

public static class StringExtensions
{
    public static bool HasText(this string? text)
    {
        return !string.IsNullOrWhiteSpace(text);
    }

    public static bool IsEmpty(this string? text)
    {
        return string.IsNullOrWhiteSpace(text);
    }

    public static Dictionary<string, string>? DivideStringIntoChunks(this string? input, string prefix, int chunkSize = 255)
    {
        // Blank input, including whitespace-only text, or a non-positive chunk size yields null
        // rather than an empty dictionary.
        if (input.IsEmpty() || chunkSize <= 0)
            return null;
        var dico = new Dictionary<string, string>();
        // For example, 600 characters with a chunk size of 255 give 3 chunks of 255, 255 and 90
        // characters.
        var numberOfChunks = (int)Math.Ceiling((double)input.Length / chunkSize);
        var inputSpan = input.AsSpan();
        for (var i = 0; i < numberOfChunks; i++)
        {
            try
            {
                var startIndex = i * chunkSize;
                var length = Math.Min(chunkSize, input.Length - startIndex);
                var chunk = inputSpan.Slice(startIndex, length);
                // The key is the prefix, an underscore and a 1-based index of at least two digits,
                // such as "p_01"; past 99 the index grows to three digits.
                var key = $"{prefix}_{i + 1:00}";
                dico.Add(key, chunk.ToString());
            }
            catch
            {
                // ignore
            }
        }

        return dico;
    }

    public static string ToHexString(this byte[] bytes)
    {
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }

    public static char DeriveDirectorySeparator(this string path)
    {
        // A forward slash wins when both kinds appear; when neither appears, the platform
        // separator is used.
        if (path.Contains('/'))
            return '/';
        return path.Contains('\\') ? '\\' : Path.DirectorySeparatorChar;
    }
}
