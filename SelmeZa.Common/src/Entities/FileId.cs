using System.IO;
using System.Text;

namespace SelmeZa.Common.Entities;

/// <summary>
/// FileId is a unique identifier for a file.
/// </summary>
public class FileId : NameId
{
    /// <summary>
    /// Prefix of the FileId, used to identify the type of NameId.
    /// </summary>
    public const string PREFIX = "File:";
    
    /// <summary>
    /// Scheme prefix for SMB paths.
    /// </summary>
    public const string SCHEMA_SMB = "smb:";

    /// <summary>
    /// Scheme prefix for file paths.
    /// </summary>
    public const string SCHEMA_FILE = "file:";

    /// <summary>
    /// Holds the scheme exactly as the constant spells it, whatever case the input used.
    /// </summary>
    private record SchemedPath(string Scheme, string Rest);

    /// <inheritdoc />
    protected override string Prefix => PREFIX;
    
    /// <summary>
    /// Create a FileId from the representation.
    /// </summary>
    /// <param name="representation">String representation of the FileId</param>
    /// <returns>A new FileId instance</returns>
    public static FileId FromRepresentation(string representation)
    {
        // Skips the prefix without checking it; input shorter than the prefix throws.
        return new FileId(representation[PREFIX.Length..]);
    }
    
    /// <summary>
    /// The path of the file.
    /// </summary>
    public string Path { get; }
    
    /// <summary>
    /// Contains the scheme of the path, such as "smb:", or "file:"
    /// </summary>
    public string Schema { get; }

    /// <summary>
    /// Initializes a new instance of the FileId class.
    /// </summary>
    /// <param name="path">Path of the file</param>
    public FileId(string path)
    {
        (var schema, var rest) = StripScheme(path);
        (Schema, Path) = (schema, rest);
    }

    /// <summary>
    /// Leaves the path as given, without stripping a scheme.
    /// </summary>
    private FileId(string scheme, string path)
    {
        Schema = scheme;
        Path = path;
    }

    /// <summary>
    /// Factory from explicitly-separated scheme and path parts (used by the
    /// deserializer). An empty string scheme means the file is a local one.
    /// </summary>
    public static FileId FromParts(string scheme, string path)
        => new(scheme ?? "", path);

    private static SchemedPath StripScheme(string? input)
    {
        if (input == null)
        {
            // A null path becomes an empty scheme and an empty path instead of throwing.
            return new SchemedPath(string.Empty, string.Empty);
        }

        // Case-insensitive match, but the constant's lowercase form is what gets stored.
        if (input.StartsWith(SCHEMA_SMB, StringComparison.OrdinalIgnoreCase))
        {
            return new SchemedPath(SCHEMA_SMB, input[SCHEMA_SMB.Length..]);
        }

        if (input.StartsWith(SCHEMA_FILE, StringComparison.OrdinalIgnoreCase))
        {
            return new SchemedPath(SCHEMA_FILE, input[SCHEMA_FILE.Length..]);
        }

        // A path without a recognised scheme is kept whole, with an empty scheme.
        return new SchemedPath(string.Empty, input);
    }

    /// <summary>
    /// Returns whether the given string is a scheme-prefixed path
    /// (smb: or file:), as opposed to a raw local path.
    /// </summary>
    public static bool HasSchema(string path)
        => path.StartsWith(SCHEMA_SMB, StringComparison.OrdinalIgnoreCase)
           || path.StartsWith(SCHEMA_FILE, StringComparison.OrdinalIgnoreCase);

    /// <inheritdoc />
    protected override string InternalFormatId()
    {
        // The scheme is left out, so "smb:x" and "file:x" produce the same representation and
        // compare as equal.
        return new StringBuilder()
            .Append(PREFIX)
            .Append(Path)
            .ToString();
    }

    /// <inheritdoc />
    public override string ToString()
    {
        // GetFileName returns null only for a null path, so "-" would show only if Path were null.
        return System.IO.Path.GetFileName(Path) ?? "-";
    }
}
