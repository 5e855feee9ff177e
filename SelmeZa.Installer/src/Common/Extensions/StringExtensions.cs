/*
 * Small string helpers: whitespace checks, splitting text into numbered fixed-size pieces keyed by
 * a prefix, lowercase hex encoding, and guessing a path's separator from its content.
 */
namespace SelmeZa.Common.Extensions;

public static class StringExtensions
{
    public static bool HasText(this string text)
    {
        return !string.IsNullOrWhiteSpace(text);
    }
    
    public static bool IsEmpty(this string text)
    {
        return string.IsNullOrWhiteSpace(text);
    }
    public static Dictionary<string, string>? DivideStringIntoChunks(this string input, string prefix, int chunkSize = 255)
    {
        if (IsEmpty(input) || chunkSize <= 0)
        {
            return null;
        }
        
        var keyValuePairs = new Dictionary<string, string>();
        var span = input.AsSpan();
        // Rounds up so a partial tail gets its own piece: length 600 with size 255 gives 3 pieces
        // of 255, 255 and 90 characters.
        var totalChunks = (int)Math.Ceiling((double)input.Length / chunkSize);

        for (var i = 0; i < totalChunks; i++)
        {
            try
            {
                var start = i * chunkSize;
                var currentChunkLength = Math.Min(chunkSize, input.Length - start);
                var chunk = span.Slice(start, currentChunkLength);
                // Keys are 1-based and padded to two digits, so prefix "x" gives x_01, x_02 and so
                // on; from the hundredth piece on the number grows to three digits.
                var key = $"{prefix}_{(i + 1):00}";
                keyValuePairs.Add(key, chunk.ToString());
            }
            catch
            {
                // ignored
            }
        }

        return keyValuePairs;
    }

    /// <summary>Returns the lowercase hex representation of the given bytes.</summary>
    public static string ToHexString(this byte[] bytes)
    {
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }
    
    public static char DeriveDirectorySeparator(this string path)
    {
        // A forward slash wins when both kinds appear; a path with neither falls back to the
        // running platform's separator.
        if (path.Contains('/'))
        {
            return '/';
        }

        if (path.Contains('\\'))
        {
            return '\\';
        }

        return Path.DirectorySeparatorChar;
    }
}
