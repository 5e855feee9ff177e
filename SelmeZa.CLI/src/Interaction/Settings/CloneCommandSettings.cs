/*
 * Binds the clone command: source and target drive ids, positional or by -s/-t, a hash choice and
 * -m to mount the target, over the shared range settings. The hidden emulator switches stay out of
 * the help text.
 */
using System.ComponentModel;
using Spectre.Console.Cli;

namespace SelmeZa.CLI.Interaction.Settings;

public class CloneCommandSettings : RangeCommandSettings
{
    [CommandArgument(0, "[source]")]
    [Description("Source drive id")]
    public string SourceArgument { get; set; }

    [CommandArgument(1, "[target]")]
    [Description("Target drive id")]
    public string TargetArgument { get; set; }

    [CommandOption("-s|--source <SOURCE>")]
    [Description("Source drive id")]
    public string SourceOption { get; set; }

    [CommandOption("-t|--target <TARGET>")]
    [Description("Target drive id")]
    public string TargetOption { get; set; }

    /// <summary>
    /// "None" is set both by the attribute, which the help shows, and by the initializer, so an
    /// absent -a reads as None.
    /// </summary>
    [CommandOption("-a|--hash <HASH>")]
    [Description("Hash of the copied data: md5, sha1, sha256, sha512")]
    [DefaultValue("None")]
    public string HashType { get; set; } = "None";

    [CommandOption("-m|--mount")]
    [Description("Mount the target when the job is done")]
    public bool IsMount { get; set; }

    [CommandOption("--source_file_emulator", IsHidden = true)]
    public bool SourceFileDriveEmulator { get; set; }

    [CommandOption("--target_file_emulator", IsHidden = true)]
    public bool TargetFileDriveEmulator { get; set; }

    public string Source => SourceArgument ?? SourceOption ?? string.Empty;

    public string Target => TargetArgument ?? TargetOption ?? string.Empty;
}
