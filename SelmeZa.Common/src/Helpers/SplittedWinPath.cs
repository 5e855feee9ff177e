namespace SelmeZa.Common.Helpers;

/// <summary>
/// A Windows path split into its volume ("C:") or UNC host ("\\server") and the path on it.
/// </summary>
public class SplittedWinPath
{
    private const char SEPARATOR = '\\';

    public char Separator => SEPARATOR;

    public string VolumeOrHost { get; }

    public string PathOnHost { get; }

    private SplittedWinPath(string volumeOrHost, string pathOnHost)
    {
        VolumeOrHost = volumeOrHost;
        PathOnHost = pathOnHost;
    }

    /// <summary>
    /// Throws ArgumentException for a path that is neither rooted on a volume nor a UNC path.
    /// </summary>
    public static SplittedWinPath FromFullPath(string path)
    {
        var normalized = path.Replace('/', SEPARATOR);
        if (normalized.StartsWith(@"\\"))
        {
            var hostEnd = normalized.IndexOf(SEPARATOR, 2);
            if (hostEnd < 0)
                return new SplittedWinPath(normalized, SEPARATOR.ToString());
            return new SplittedWinPath(normalized[..hostEnd], normalized[hostEnd..]);
        }

        if (normalized.Length >= 2 && char.IsLetter(normalized[0]) && normalized[1] == ':')
        {
            var rest = normalized[2..];
            return new SplittedWinPath(normalized[..2], rest.Length == 0 ? SEPARATOR.ToString() : rest);
        }

        throw new ArgumentException($"Not a full Windows path: {path}", nameof(path));
    }
}
