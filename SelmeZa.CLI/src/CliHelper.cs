/*
 * Styles the command-line help in the CLI's purple and aquamarine, draws a title banner, and tells
 * which commands take a drive or path after their name. The style is one static instance built
 * once, and its strings are Spectre markup color names.
 */
using SelmeZa.CLI.App;
using Spectre.Console;
using Spectre.Console.Cli.Help;
using Spectre.Console.Rendering;

namespace SelmeZa.CLI;

public static class CliHelper
{
    /// <summary>
    /// Headers use purple; commands and required values use aquamarine; optional parts and default
    /// values use grey.
    /// </summary>
    public static HelpProviderStyle Style { get; } = new()
    {
        Description = new DescriptionStyle { Header = "mediumpurple1" },
        Usage = new UsageStyle
        {
            Header = "mediumpurple1",
            CurrentCommand = "aquamarine3",
            Command = "aquamarine3",
            Options = "grey",
            RequiredArgument = "aquamarine3",
            OptionalArgument = "grey",
        },
        Examples = new ExampleStyle { Header = "mediumpurple1", Arguments = "aquamarine3" },
        Arguments = new ArgumentStyle { Header = "mediumpurple1", RequiredArgument = "aquamarine3", OptionalArgument = "grey" },
        Commands = new CommandStyle { Header = "mediumpurple1", ChildCommand = "aquamarine3", RequiredArgument = "aquamarine3" },
        Options = new OptionStyle
        {
            Header = "mediumpurple1",
            DefaultValueHeader = "grey",
            DefaultValue = "grey",
            RequiredOptionValue = "aquamarine3",
            OptionalOptionValue = "grey",
        },
    };

    /// <summary>
    /// The title as a rule across the console.
    /// </summary>
    public static IEnumerable<IRenderable> GetBanner(string title)
    {
        // Markup.Escape makes brackets in the title print as text instead of opening markup; the
        // blank line after the rule sets it apart from the output below.
        return
        [
            new Rule($"[bold mediumpurple1]{Markup.Escape(title)}[/]") { Justification = Justify.Left },
            Text.NewLine,
        ];
    }

    /// <summary>
    /// The commands that need a drive or a path after them; list takes none.
    /// </summary>
    public static bool IsCommandWithArgs(string command)
    {
        // The match is exact and case-sensitive against the ConstLib spellings, so "Info", "list"
        // and any unknown command give false.
        return command is ConstLib.INFO_COMMAND or ConstLib.CLONE_COMMAND or ConstLib.BACKUP_COMMAND
            or ConstLib.RESTORE_COMMAND or ConstLib.ERASE_COMMAND;
    }
}
