/*
 * Binds the erase command: only a target, positional or by -t, plus the written pattern,
 * verification, erase mode, a file system to create afterward and a mount switch, over the shared
 * range and --yes. Unlike the other job settings, it also keeps the raw argument list.
 */
using System.ComponentModel;
using Spectre.Console.Cli;

namespace SelmeZa.CLI.Interaction.Settings;

public class EraseCommandSettings : RangeCommandSettings
{
    [CommandArgument(0, "[target]")]
    [Description("Target drive id")]
    public string TargetArgument { get; set; }

    [CommandOption("-t|--target <TARGET>")]
    [Description("Target drive id")]
    public string TargetOption { get; set; }

    /// <summary>
    /// This is the single -p pattern; numbered per-pass patterns arrive separately through the
    /// hidden --pass_pattern.
    /// </summary>
    [CommandOption("-p|--pattern <PATTERN>")]
    [Description("Hex pattern written over the drive")]
    public string Pattern { get; set; }

    /// <summary>
    /// "N:PATTERN" pairs that ArgumentsExpander makes of -pN/--patternN.
    /// </summary>
    [CommandOption("--pass_pattern <PATTERN>", IsHidden = true)]
    public string[] NumberedPassPatterns { get; set; }

    [CommandOption("--verify")]
    [Description("Read the drive back after the numbered passes")]
    public bool IsVerify { get; set; }

    [CommandOption("-e|--mode <MODE>")]
    [Description("Erase mode, overwrite when absent")]
    public string EraseMode { get; set; }

    [CommandOption("-f|--format <FILESYSTEM>")]
    [Description("File system to create after the erase: ntfs or exfat")]
    public string FileSystemAfterErase { get; set; }

    [CommandOption("-m|--mount")]
    [Description("Mount the drive when the job is done")]
    public bool IsMount { get; set; }

    [CommandOption("--target_file_emulator", IsHidden = true)]
    public bool TargetFileDriveEmulator { get; set; }

    /// <summary>
    /// A positional target wins over -t; with neither given, the result is empty.
    /// </summary>
    public string Target => TargetArgument ?? TargetOption ?? string.Empty;

    /// <summary>
    /// The arguments as typed, set before validation; conflict messages name the flag the user used.
    /// </summary>
    public IReadOnlyList<string> Arguments { get; set; }
}
