using System.ComponentModel;
using Spectre.Console.Cli;

namespace SelmeZa.CLI.Interaction.Settings;

/// <summary>
/// The byte range and the --yes answer shared by the commands that read or write a drive.
/// </summary>
public class RangeCommandSettings : CommandSettings
{
    [CommandOption("-b|--byte_offset <OFFSET>")]
    [Description("Byte offset to start from")]
    [DefaultValue("0")]
    public string ByteOffset { get; set; } = "0";

    [CommandOption("-c|--byte_count <COUNT>")]
    [Description("Number of bytes to process, to the end of the drive when absent")]
    public string ByteCount { get; set; }

    [CommandOption("--yes")]
    [Description("Answer yes to every question and start without asking")]
    public bool ForceYes { get; set; }
}
