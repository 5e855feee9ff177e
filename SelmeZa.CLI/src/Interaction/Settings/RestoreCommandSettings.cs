/*
 * Binds the restore command: an image file source and a target drive, each positional or by -s/-t,
 * with hash, mount, zip or zstd reading and share credentials, over the shared byte range and
 * --yes. The set mirrors backup's with the roles of file and drive swapped, and it has no
 * splitting.
 */
using System.ComponentModel;
using Spectre.Console.Cli;

namespace SelmeZa.CLI.Interaction.Settings;

public class RestoreCommandSettings : RangeCommandSettings
{
    [CommandArgument(0, "[source]")]
    [Description("Image file to read")]
    public string SourceArgument { get; set; }

    [CommandArgument(1, "[target]")]
    [Description("Target drive id")]
    public string TargetArgument { get; set; }

    [CommandOption("-s|--source <SOURCE>")]
    [Description("Image file to read")]
    public string SourceOption { get; set; }

    [CommandOption("-t|--target <TARGET>")]
    [Description("Target drive id")]
    public string TargetOption { get; set; }

    [CommandOption("-a|--hash <HASH>")]
    [Description("Hash of the copied data: md5, sha1, sha256, sha512")]
    [DefaultValue("None")]
    public string HashType { get; set; } = "None";

    [CommandOption("-m|--mount")]
    [Description("Mount the target when the job is done")]
    public bool IsMount { get; set; }

    /// <summary>
    /// -z and --zstd are independent booleans read as given.
    /// </summary>
    [CommandOption("-z|--zip")]
    [Description("Read the image as a zip archive")]
    public bool IsZip { get; set; }

    [CommandOption("--zstd")]
    [Description("Read the image as zstd-compressed")]
    public bool IsZstd { get; set; }

    /// <summary>
    /// Credentials for a share path; both are optional strings and stay null when not given.
    /// </summary>
    [CommandOption("--share-user <USER>")]
    [Description("User name for a network share")]
    public string ShareUsername { get; set; }

    [CommandOption("--share-pass <PASSWORD>")]
    [Description("Password for a network share")]
    public string SharePassword { get; set; }

    [CommandOption("--target_file_emulator", IsHidden = true)]
    public bool TargetFileDriveEmulator { get; set; }

    /// <summary>
    /// A positional source wins over -s; with neither given, the value is empty, not null.
    /// </summary>
    public string Source => SourceArgument ?? SourceOption ?? string.Empty;

    public string Target => TargetArgument ?? TargetOption ?? string.Empty;
}
