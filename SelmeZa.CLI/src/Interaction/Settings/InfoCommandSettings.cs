/*
 * Binds the info command: a drive id, which angle brackets make mandatory, with switches for
 * identify data and JSON output.
 */
using System.ComponentModel;
using Spectre.Console.Cli;

namespace SelmeZa.CLI.Interaction.Settings;

public class InfoCommandSettings : CommandSettings
{
    [CommandArgument(0, "<drive>")]
    [Description("Drive id")]
    public string Drive { get; set; }

    [CommandOption("-i|--identify")]
    [Description("Show the drive's identify data")]
    public bool IsIdData { get; set; }

    [CommandOption("-j|--json")]
    [Description("Write the report as JSON")]
    public bool IsJson { get; set; }
}
