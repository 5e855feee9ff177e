/*
 * Binds the backup command: a source drive and an image target, each given positionally or by
 * -s/-t, plus hash, compression, split size and share credentials, on top of the shared byte range
 * and --yes. Spectre.Console.Cli fills the properties from the parsed command line, and Source and
 * Target merge the two spellings.
 */
using System.ComponentModel;
using Spectre.Console.Cli;

namespace SelmeZa.CLI.Interaction.Settings;

public class BackupCommandSettings : RangeCommandSettings
{
    /// <summary>
    /// Square brackets make the positional optional, so -s alone can name the source.
    /// </summary>
    [CommandArgument(0, "[source]")]
    [Description("Source drive id")]
    public string SourceArgument { get; set; }

    [CommandArgument(1, "[target]")]
    [Description("Image file or folder to write")]
    public string TargetArgument { get; set; }

    [CommandOption("-s|--source <SOURCE>")]
    [Description("Source drive id")]
    public string SourceOption { get; set; }

    [CommandOption("-t|--target <TARGET>")]
    [Description("Image file or folder to write")]
    public string TargetOption { get; set; }

    [CommandOption("-a|--hash <HASH>")]
    [Description("Hash of the copied data: md5, sha1, sha256, sha512")]
    [DefaultValue("None")]
    public string HashType { get; set; } = "None";

    [CommandOption("-z|--zip")]
    [Description("Write a zip archive")]
    public bool IsZip { get; set; }

    [CommandOption("--zstd")]
    [Description("Write a zstd-compressed image")]
    public bool IsZstd { get; set; }

    [CommandOption("-l|--split <SIZE>")]
    [Description("Split the image into files of this size (1GB to 100TB)")]
    public string SplitSize { get; set; }

    [CommandOption("--share-user <USER>")]
    [Description("User name for a network share")]
    public string ShareUsername { get; set; }

    [CommandOption("--share-pass <PASSWORD>")]
    [Description("Password for a network share")]
    public string SharePassword { get; set; }

    [CommandOption("--source_file_emulator", IsHidden = true)]
    public bool SourceFileDriveEmulator { get; set; }

    /// <summary>
    /// A positional value wins over -s when both are given; with neither, the result is an empty
    /// string, not null.
    /// </summary>
    public string Source => SourceArgument ?? SourceOption ?? string.Empty;

    public string Target => TargetArgument ?? TargetOption ?? string.Empty;
}
