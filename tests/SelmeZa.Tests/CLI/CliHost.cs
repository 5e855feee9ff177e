/*
 * Runs the CLI's commands in-process for tests. The constructor makes a temp folder with a
 * zero-filled 1 MiB file for each image name and builds the /FileEmulators startup argument from
 * their paths. Run registers the program's services, adds this host's startup arguments and temp
 * directories service, and sends console output to a string instead of the terminal.
 */
using Microsoft.Extensions.DependencyInjection;
using SelmeZa.CLI;
using SelmeZa.CLI.App;
using SelmeZa.CLI.Infrastructure;
using SelmeZa.CLI.Interaction;
using SelmeZa.CLI.Interaction.Commands;
using SelmeZa.Common;
using SelmeZa.Common.Emulators;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Startup;
using SelmeZa.Domain.Entities;
using SelmeZa.Infrastructure.Services;
using SelmeZa.Infrastructure.Services.Wrappers;
using Spectre.Console;
using Spectre.Console.Cli;

namespace SelmeZa.Tests.CLI;

/// <summary>
/// mdcli's commands over the program's own registrations (Program.SetupServices) and emulated
/// drives made of files in a temp folder; the data folder service refuses non-Windows, so that
/// one service is swapped for a temp-folder one.
/// </summary>
internal sealed class CliHost
{
    public CliHost(params string[] images)
    {
        Folder = Directory.CreateTempSubdirectory("selmeza-cli-").FullName;
        foreach (var image in images)
            File.WriteAllBytes(PathOf(image), new byte[1024 * 1024]);
        // The paths are joined with commas into one argument, so the emulator service turns each
        // file into a drive.
        FileEmulators = "/FileEmulators:" + string.Join(",", images.Select(PathOf));
    }

    public string Folder { get; }

    public string FileEmulators { get; }

    public string Output => __Output.ToString();

    private readonly StringWriter __Output = new();

    public string PathOf(string name) => Path.Combine(Folder, name);

    /// <summary>
    /// The short form always starts with the emulated drives; the two-array form lets a test pass
    /// other startup arguments.
    /// </summary>
    public int Run(params string[] args) => Run([FileEmulators], args);

    public int Run(string[] startupArgs, string[] args)
    {
        var arguments = new StartupArguments(new CommandLineArgumentParser());
        arguments.ParseArguments(startupArgs);

        var services = Program.SetupServices();
        // These registrations come after Program.SetupServices, so for a single resolve they
        // replace the program's own IStartupArguments and IDirectoriesService.
        services.AddSingleton<IStartupArguments>(arguments);
        services.AddSingleton<IDirectoriesService>(new TempDirectories(Folder));

        // The callback registers the emulated drives once the resolver exists, before any command
        // runs.
        var app = new CommandApp(new TypeRegistrar(services,
            resolver => ((IEmulatorService)resolver.Resolve(typeof(IEmulatorService))).RegisterEmulators()));
        app.Configure(config =>
        {
            // Exceptions reach the test instead of being turned into an exit code, and with strict
            // parsing an unknown option is an error rather than being ignored.
            config.PropagateExceptions();
            config.UseStrictParsing();
            // Output goes to __Output without colour prompts or interaction, so tests can read it
            // through Output.
            config.ConfigureConsole(AnsiConsole.Create(new AnsiConsoleSettings
            {
                Out = new AnsiConsoleOutput(__Output),
                Interactive = InteractionSupport.No,
            }));
            config.AddCommand<ListDrivesCommand>(ConstLib.LIST_COMMAND);
            config.AddCommand<InfoCommand>(ConstLib.INFO_COMMAND);
            config.AddCommand<CloneCommand>(ConstLib.CLONE_COMMAND);
            config.AddCommand<BackupCommand>(ConstLib.BACKUP_COMMAND);
            config.AddCommand<RestoreCommand>(ConstLib.RESTORE_COMMAND);
            Program.AddEraseCommand(config);
        });
        // Arguments pass through the same expander the program uses, so numbered erase pass
        // options work here too.
        return app.Run(ArgumentsExpander.Expand(args));
    }
}
