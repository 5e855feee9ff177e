using SelmeZa.Common;
using SelmeZa.Common.Entities;

namespace SelmeZa.CLI.Interaction.Commands;

/// <summary>
/// Splits a path argument into its scheme ("", "smb:" or "file:") and the path, refusing a value
/// that names no file or holds characters a Windows path cannot.
/// </summary>
public class CommonPathParser
{
    private static readonly char[] __RestrictedChars = ['<', '>', '"', '|', '?', '*'];

    private readonly bool __IsSource;

    /// <param name="isSource">Whether the path is the job's source; it picks the messages.</param>
    public CommonPathParser(bool isSource)
    {
        __IsSource = isSource;
    }

    public Result<(string schema, string path), string> Parse(string value)
    {
        // Quotes copied around a path with spaces are part of no file name.
        var text = value?.Trim().Trim('"').Trim() ?? string.Empty;
        var fileId = new FileId(text);
        var path = fileId.Path;

        // A drive letter's colon is the only ':' a path may hold.
        var rest = path.Length >= 2 && path[1] == ':' ? path[2..] : path;

        if (path.Length == 0 || (__IsSource && (path.EndsWith('\\') || path.EndsWith('/'))))
        {
            return Result.Failure<(string, string), string>(
                Str.Get(__IsSource ? "CLI_Source_NotAFile" : "CLI_Target_NotAFile", value));
        }

        if (rest.IndexOfAny(__RestrictedChars) >= 0 || rest.Contains(':') || rest.Any(char.IsControl))
        {
            return Result.Failure<(string, string), string>(
                Str.Get(__IsSource ? "CLI_Source_RestrictedChars" : "CLI_Target_RestrictedChars", value));
        }

        return Result.Success<(string, string), string>((fileId.Schema, path));
    }
}
