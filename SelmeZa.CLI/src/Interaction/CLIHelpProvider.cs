/*
 * Builds the custom help screen for the mdcli tool on top of the Spectre.Console.Cli HelpProvider.
 * Write assembles the sections in a fixed order: banner header, description, usage, arguments,
 * commands, options, then the modes, availability and notes grids that only the erase command
 * gets, then examples and a units footer. Most overridden sections take the base output and add to
 * it or rewrite it depending on the command name, and a null command stands for the root help
 * screen. Mode names come from the EraseModeParser constants, and user-facing text comes from
 * Str.Get resource keys with format arguments.
 */
using SelmeZa.BL.Erase.Check;
using SelmeZa.CLI.Interaction.Settings;
using SelmeZa.Common;
using Spectre.Console;
using Spectre.Console.Cli;
using Spectre.Console.Cli.Help;
using Spectre.Console.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelmeZa.CLI.Interaction;

/// <summary>
/// The settings go unchanged to the base provider, and the class keeps no other instance state.
/// </summary>
public class CLIHelpProvider(ICommandAppSettings settings) : HelpProvider(settings)
{
    private const string DRIVE_TITLE = "DRIVE";
    private const string AVAILABILITY_TITLE = "AVAILABILITY";
    private const string NOTES_TITLE = "NOTES";
    /// <summary>
    /// Placeholder value shown after the -pN/--patternN option in the extra numbered-pass row.
    /// </summary>
    private const string PASS_PATTERN_VALUE = "<PATTERN>";
    private const string SATA_DEVICE = "SATA";
    private const string NVME_DEVICE = "NVMe";
    private const string NVME_SATA_DEVICE = "NVMe/SATA";
    private const string WINDOWS_HOST = "Windows";
    private const string WINPE_HOST = "WinPE";
    private const string NOT_SUPPORTED = "";

    /// <summary>
    /// White style shared by column headers, drive type names and the 00 cell written into the
    /// pattern option row.
    /// </summary>
    private static readonly Style __NameStyle = new(Color.White);

    /// <summary>
    /// Sections that do not apply return an empty sequence, so the order of these AddRange calls
    /// alone sets the layout, and moving a call moves its section on screen.
    /// </summary>
    public override IEnumerable<IRenderable> Write(ICommandModel model, ICommandInfo? command)
    {
        List<IRenderable> result = [];

        // Header
        result.AddRange(GetHeader(model, command));

        // Description
        result.AddRange(GetDescription(model, command));

        // Usage
        result.AddRange(GetUsage(model, command));

        // Arguments
        result.AddRange(GetArguments(model, command));

        // Commands
        result.AddRange(GetCommands(model, command));

        // Options
        result.AddRange(GetOptions(model, command));

        // Modes
        result.AddRange(GetModes(command));

        // Availability
        result.AddRange(GetAvailability(command));

        // Notes
        result.AddRange(GetNotes(command));

        // Examples
        if (command is not { Name: "list" })
        {
            // The condition is also true for a null command, so the root help still shows the base
            // examples and only list drops them.
            result.AddRange(GetExamples(model, command));
        }

        // Footer
        result.AddRange(GetFooter(model, command));

        return result;
    }

    public override IEnumerable<IRenderable> GetHeader(ICommandModel model, ICommandInfo? command)
    {
        List<IRenderable> content = [Text.NewLine];
        // The banner text comes from nameof, so it is the literal root namespace name and does not
        // change with resource strings.
        content.AddRange(CliHelper.GetBanner(nameof(SelmeZa)));
        content.Add(Text.NewLine);

        return [.. content];
    }

    public override IEnumerable<IRenderable> GetArguments(ICommandModel model, ICommandInfo? command)
    {
        List<IRenderable?> result = [.. base.GetArguments(model, command)];
        // The tip is added for every named command except list, and not on the root help screen,
        // which keeps only the base arguments.
        if (command is not null && command.Name != "list")
        {
            result.AddRange(
            [
                Text.NewLine,
                new Markup($"    {Str.Get("CLI_Arguments_Tip", "[aquamarine3]", "[mediumpurple1]")}"),
                Text.NewLine
            ]);
        }

        return [.. result];
    }

    public override IEnumerable<IRenderable?> GetUsage(ICommandModel model, ICommandInfo? command)
    {
        string name = (command == null) ? "<COMMAND>" : command.Name;
        // Worked cases: null gives "mdcli.exe <COMMAND> <OPTIONS>", erase gives "mdcli.exe erase
        // [target] <OPTIONS>", info gives "mdcli.exe info <drive> <OPTIONS>", and any other named
        // command gets "[source] [target] <OPTIONS>". The list command ends with just a trailing
        // space after its name.
        string usageOptions = command == null ? "<OPTIONS>" : "[source] [target] <OPTIONS>";
        if (command?.Name == "erase")
        {
            usageOptions = "[target] <OPTIONS>";
        }
        else if (command?.Name == "info")
        {
            usageOptions = "<drive> <OPTIONS>";
        }
        else if (command?.Name == "list")
        {
            usageOptions = "";
        }

        return
        [
            new Markup("[mediumpurple1]USAGE:[/] "),
            Text.NewLine,
            new Text($"mdcli.exe {name} {usageOptions}"),
            Text.NewLine
        ];
    }

    public override IEnumerable<IRenderable?> GetOptions(ICommandModel model, ICommandInfo? command)
    {
        // The list command drops the whole options section, including the base one.
        if (command is { Name: "list" })
        {
            return [];
        }

        List<IRenderable?> result = [.. base.GetOptions(model, command)];

        // Global help
        if (command is null)
        {
            // On the root help screen the base options grid is kept as is, with a tip line added
            // after it.
            result.AddRange(
            [
                Text.NewLine,
                new Text($"   {Str.Get("CLI_Options_Tip")}"),
                Text.NewLine
            ]);

            return [.. result];
        }

        // Grid with details
        Grid g1 = (result[1] as Grid)!;
        // The base output is taken to hold the options grid at index 1. The code copies that
        // grid's columns into a new grid, refills its rows in filtered order, and puts the new
        // grid back into the same slot at the end.
        Grid g2 = new();
        _ = g2.AddColumns([.. g1.Columns]);
        IRenderable[]? delayedIssue = null;
        foreach (GridRow row in g1.Rows)
        {
            IRenderable?[] renderables = [.. row];
            // Options are matched by substring on the first cell's text, so any option whose name
            // contains one of these strings is treated the same way.
            string issue = renderables[0]!.ToString()!;
            if (issue.Contains("--version") || issue.Contains("--help"))
            {
                continue;
            }

            // The --yes row is held back and added after the loop, so it always ends the options
            // list, whatever the declaration order.
            if (issue.Contains("--yes"))
            {
                delayedIssue = renderables!;
                continue;
            }

            // When the grid has more than two columns, the pattern row's second cell is
            // overwritten with 00 in name style. The generic numbered-pass row is then inserted
            // directly below it.
            if (renderables.Length > 2 && issue.Contains("--pattern"))
            {
                renderables[1] = new Text("00", __NameStyle);
                g2.AddRow(renderables!);
                AddNumberedPasses(g2);
                continue;
            }

            g2.AddRow(renderables!);
        }

        if (delayedIssue != null)
        {
            g2.AddRow(delayedIssue);
        }

        result[1] = g2;
        return [.. result];
    }

    private IEnumerable<IRenderable> GetModes(ICommandInfo? command)
    {
        if (command?.Name != "erase")
        {
            return [];
        }

        // The grid has three columns: mode name, drive type and description. The first two do not
        // wrap, so only the description wraps on narrow consoles.
        Grid g = new();
        _ = g.AddColumn(new() { Padding = new Padding(4, 0, 4, 0), NoWrap = true });
        _ = g.AddColumn(new() { Padding = new Padding(0, 0, 4, 0), NoWrap = true });
        _ = g.AddColumn(new() { Padding = new Padding(0, 0, 0, 0) });

        // Header
        _ = g.AddRow(Text.Empty, new Text(DRIVE_TITLE, __NameStyle), Text.Empty);

        // Modes
        AddMode(g, EraseModeParser.OVERWRITE, Str.Get("CLI_Erase_ModeDeviceAny"), Str.Get("CLI_Erase_ModePattern"));
        AddMode(g, EraseModeParser.FORMAT_NVM, NVME_DEVICE, Str.Get("CLI_Help_FormatNvm"));
        AddMode(g, EraseModeParser.FORMAT_NVM_CRYPTO, NVME_DEVICE, Str.Get("CLI_Help_FormatNvmCrypto"));
        AddMode(g, EraseModeParser.SECURE_ERASE, SATA_DEVICE, Str.Get("CLI_Help_SecureErase"));
        AddMode(g, EraseModeParser.SECURE_ERASE_ENHANCED, SATA_DEVICE, Str.Get("CLI_Help_SecureEraseEnhanced"));
        AddMode(g, EraseModeParser.SANITIZE_BLOCK, NVME_SATA_DEVICE, Str.Get("CLI_Help_BlockErase"));
        AddMode(g, EraseModeParser.SANITIZE_CRYPTO, NVME_SATA_DEVICE, Str.Get("CLI_Help_CryptoErase"));
        AddMode(g, EraseModeParser.SANITIZE_OVERWRITE, NVME_SATA_DEVICE, Str.Get("CLI_Help_SanitizeOverwrite"));

        return
        [
            Text.NewLine,
            new Markup("[mediumpurple1]MODES:[/]"),
            Text.NewLine,
            g
        ];
    }

    private IEnumerable<IRenderable> GetAvailability(ICommandInfo? command)
    {
        if (command?.Name != "erase")
        {
            return [];
        }

        // The grid has four columns: mode, then NVMe direct, SATA direct and adapter, following
        // the header row below. NOT_SUPPORTED marks a combination where no host is listed.
        Grid g = new();
        _ = g.AddColumn(new() { Padding = new Padding(4, 0, 4, 0), NoWrap = true });
        _ = g.AddColumn(new() { Padding = new Padding(0, 0, 4, 0), NoWrap = true });
        _ = g.AddColumn(new() { Padding = new Padding(0, 0, 4, 0), NoWrap = true });
        _ = g.AddColumn(new() { Padding = new Padding(0, 0, 0, 0), NoWrap = true });

        // Header
        _ = g.AddRow(Text.Empty,
            new Text(Str.Get("CLI_Erase_AvailabilityNvmeDirect"), __NameStyle),
            new Text(Str.Get("CLI_Erase_AvailabilitySataDirect"), __NameStyle),
            new Text(Str.Get("CLI_Erase_AvailabilityAdapter"), __NameStyle)
        );

        // Availability
        AddAvailability(g, EraseModeParser.OVERWRITE, WINDOWS_HOST, WINDOWS_HOST, WINDOWS_HOST);
        AddAvailability(g, EraseModeParser.FORMAT_NVM, WINPE_HOST, NOT_SUPPORTED, WINDOWS_HOST);
        AddAvailability(g, EraseModeParser.FORMAT_NVM_CRYPTO, WINPE_HOST, NOT_SUPPORTED, WINDOWS_HOST);
        AddAvailability(g, EraseModeParser.SECURE_ERASE, NOT_SUPPORTED, WINPE_HOST, NOT_SUPPORTED);
        AddAvailability(g, EraseModeParser.SECURE_ERASE_ENHANCED, NOT_SUPPORTED, WINPE_HOST, NOT_SUPPORTED);
        AddAvailability(g, EraseModeParser.SANITIZE_BLOCK, WINDOWS_HOST, WINPE_HOST, WINDOWS_HOST);
        AddAvailability(g, EraseModeParser.SANITIZE_CRYPTO, WINDOWS_HOST, WINPE_HOST, WINDOWS_HOST);
        AddAvailability(g, EraseModeParser.SANITIZE_OVERWRITE, WINPE_HOST, WINPE_HOST, WINDOWS_HOST);

        return
        [
            Text.NewLine,
            new Markup("[mediumpurple1]AVAILABILITY:[/]"),
            Text.NewLine,
            g,
            Text.NewLine,
            AvailabilityNotes()
        ];
    }

    /// <summary>
    /// Explanatory lines shown under the availability grid, indented four columns to line up with
    /// it.
    /// </summary>
    private static IRenderable AvailabilityNotes()
    {
        string url = "https://downloads.example/download-winpe";

        Grid result = new();
        _ = result.AddColumn(new() { Padding = new Padding(4, 0, 0, 0) });
        _ = result.AddRow(new Text(Str.Get("CLI_Erase_NoteEmptyCellText")));
        _ = result.AddRow(new Text(Str.Get("CLI_Erase_NoteDirectText")));
        _ = result.AddRow(new Text(Str.Get("CLI_Erase_NoteAdapterText")));
        _ = result.AddRow(new Text(Str.Get("CLI_Erase_NoteAdapterSupportText")));
        // The link is passed as a format argument in Spectre markup, so this resource string is
        // parsed as markup and must stay valid markup.
        _ = result.AddRow(new Markup(Str.Get("CLI_Erase_NoteWinPeText", $"[link={url}]{url}[/]")));
        return result;
    }

    /// <summary>
    /// The host arguments must follow the header column order: NVMe direct, SATA direct, then
    /// adapter.
    /// </summary>
    private static void AddAvailability(Grid grid, string mode, string nvme, string sata, string adapter)
    {
        _ = grid.AddRow(new Text(mode), new Text(nvme), new Text(sata), new Text(adapter));
    }

    private static void AddMode(Grid grid, string mode, string device, string description)
    {
        _ = grid.AddRow(new Text(mode), new Text(device, __NameStyle), new Text(description));
    }

    /// <summary>
    /// Adds a three-cell row laid out like the base option rows: the name and value placeholder, an
    /// empty middle cell, and a description built from resource format arguments.
    /// </summary>
    private static void AddNumberedPasses(Grid grid)
    {
        _ = grid.AddRow(
            new Paragraph().Append("-pN, --patternN ", Style.Plain).Append(PASS_PATTERN_VALUE, CliHelper.Style.Options.OptionalOptionValue),
            Text.Empty,
            new Text(Str.Get("CLI_Erase_MultiPassPattern", 35, "--pattern")));
    }

    public override IEnumerable<IRenderable> GetExamples(ICommandModel model, ICommandInfo? command)
    {
        List<IRenderable> result = [.. base.GetExamples(model, command)];

        // For erase, the multi-pass examples and then the firmware-mode examples are added after
        // the base examples.
        if (command?.Name == "erase")
        {
            result.AddRange(MultiPassExamples());
            result.AddRange(FirmwareEraseExamples());
        }

        return [.. result];
    }

    private static IEnumerable<IRenderable> MultiPassExamples()
    {
        return RenderExamples(
        [
            "erase d3 -p1 00 -p2 FF -p3 9A7B",
            "erase d3 --pattern1 00 --pattern2 FF --verify"
        ]);
    }

    private static IEnumerable<IRenderable> FirmwareEraseExamples()
    {
        return RenderExamples(
        [
            "erase d3 -e format_nvm",
            "erase d3 -e secure_erase_enhanced",
            "erase d3 -e sanitize_crypto",
            "erase d3 -e sanitize_overwrite -p FF"
        ]);
    }

    /// <summary>
    /// Each example is prefixed with a four-space indent and the program name, and is followed by a
    /// newline.
    /// </summary>
    private static IEnumerable<IRenderable> RenderExamples(string[] examples)
    {
        List<IRenderable> result = [];
        foreach (string example in examples)
        {
            result.Add(new Paragraph().Append("    mdcli.exe ", Style.Plain).Append(example, CliHelper.Style.Examples.Arguments));
            result.Add(Text.NewLine);
        }

        return result;
    }

    private IEnumerable<IRenderable> GetNotes(ICommandInfo? command)
    {
        if (command?.Name != "erase")
        {
            return [];
        }

        // There are two columns: a label that does not wrap, and note text that does wrap. Rows
        // with an empty label read as extra lines of the note above them.
        Grid g = new();
        _ = g.AddColumn(new() { Padding = new Padding(4, 0, 4, 0), NoWrap = true });
        _ = g.AddColumn(new() { Padding = new Padding(0, 0, 0, 0) });

        // Verification
        _ = g.AddRow(
            new Text(Str.Get("CLI_Erase_NoteVerification"), Style.Plain),
            new Text(Str.Get("CLI_Erase_NoteVerificationText", EraseSignature.HexText, nameof(SelmeZa), 10), Style.Plain)
        );

        // Format NVM
        _ = g.AddRow(new Text(Str.Get("CLI_Erase_NoteFormatNvm"), Style.Plain), new Text(Str.Get("CLI_Erase_NoteFormatNvmText"), Style.Plain));

        // SATA Secure Erase
        _ = g.AddRow(new Text(Str.Get("CLI_Erase_NoteSecureErase"), Style.Plain), new Text(Str.Get("CLI_Erase_NoteSecureEraseText", EraseModeParser.SECURE_ERASE, EraseModeParser.SECURE_ERASE_ENHANCED), Style.Plain));
        // These rows have empty labels, so they continue the SATA Secure Erase note.
        _ = g.AddRow(Text.Empty, new Text(Str.Get("CLI_Erase_NoteSecureEraseDirect"), Style.Plain));
        _ = g.AddRow(Text.Empty, new Text(Str.Get("CLI_Erase_NoteSecureEraseStop"), Style.Plain));
        _ = g.AddRow(Text.Empty, new Text(Str.Get("CLI_Erase_NoteSecureErasePassword", "AutoATAWindowsString12345678901"), Style.Plain));
        _ = g.AddRow(Text.Empty, new Text(Str.Get("CLI_Erase_NoteSecureEraseLocked"), Style.Plain));

        // Sanitize
        _ = g.AddRow(new Text(Str.Get("CLI_Erase_NoteSanitize"), Style.Plain), new Text(Str.Get("CLI_Erase_NoteSanitizeText"), Style.Plain));

        return
        [
            Text.NewLine,
            new Markup("[mediumpurple1]NOTES:[/]"),
            Text.NewLine,
            g
        ];
    }

    public override IEnumerable<IRenderable> GetFooter(ICommandModel model, ICommandInfo? command)
    {
        // The list and info screens end with a single blank line instead of the units table.
        if (command is { Name: "list" } or { Name: "info" })
        {
            return [Text.NewLine];
        }

        // Suffixes without B are powers of 1024 and suffixes with B are powers of 1000. For
        // example, G is 1024 * 1024 * 1024 = 1_073_741_824 and GB is 1_000_000_000.
        Table table = new();
        string title = Str.Get("CLI_Units_Column_Header3");
        _ = table.Border(TableBorder.Minimal);
        _ = table.AddColumn($"  {Str.Get("CLI_Units_Column_Header1")}");
        _ = table.AddColumn(Str.Get("CLI_Units_Column_Header2"));
        _ = table.AddColumn(title);
        // The third column header is lowercased and reused as the unit word at the end of every
        // row.
        string lower = title.ToLowerInvariant();
        _ = table.AddRow($"  K", $"1_024", $"1K = 1_024 {lower}");
        _ = table.AddRow($"  KB", $"1_000", $"1KB = 1_000 {lower}");
        _ = table.AddRow($"  M", $"1_048_576", $"1024 * 1024, 1M = 1_048_576 {lower}");
        _ = table.AddRow($"  MB", $"1_000_000", $"1000 * 1000, 1MB = 1_000_000 {lower}");
        _ = table.AddRow($"  G", $"1_073_741_824", $"1024 * 1024 * 1024, 1G = 1_073_741_824 {lower}");
        _ = table.AddRow($"  GB", $"1_000_000_000", $"1000 * 1000 * 1000, 1GB = 1_000_000_000 {lower}");
        _ = table.AddRow($"  T", $"1_099_511_627_776", $"1024 * 1024 * 1024 * 1024, 1T = 1_099_511_627_776 {lower}");
        _ = table.AddRow($"  TB", $"1_000_000_000_000", $"1000 * 1000 * 1000 * 1000, 1TB = 1_000_000_000_000 {lower}");

        return
        [
            Text.NewLine,
            new Markup($"[mediumpurple1]{Str.Get("CLI_Units_Title")}:[/]"),
            Text.NewLine,
            table,
            Text.NewLine
        ];
    }
}
