/*
 * Entry point of the command-line tool. It checks the Windows version and administrator rights,
 * splits the raw arguments at --startup-args and adds WinPE defaults to the startup part. It then
 * builds two containers. A small one parses the startup arguments and configures Serilog. The full
 * one from SetupServices goes to Spectre.Console.Cli through TypeRegistrar, and the
 * OnBuildFinished callback finishes setup against it. The static __Arguments field carries the
 * split arguments between these steps. Commands and examples are registered on a CommandApp, and
 * failures become console messages plus a nonzero exit code.
 */
using System.Reflection;
using FluentValidation;
using SelmeZa.Common;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SelmeZa.CLI.App;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Startup;
using SelmeZa.BL;
using SelmeZa.CLI.Infrastructure;
using SelmeZa.CLI.Interaction;
using SelmeZa.CLI.Interaction.Commands;
using SelmeZa.CLI.Interaction.InputValidators;
using SelmeZa.CLI.Interaction.Settings;
using SelmeZa.Common.Emulators;
using SelmeZa.Common.Interfaces.Devices.Erase.Sanitize;
using Microsoft.Extensions.Localization;
using SelmeZa.Domain.Entities;
using SelmeZa.Infrastructure;
using SelmeZa.Infrastructure.Services;
using SelmeZa.Infrastructure.Services.Wrappers;
using Serilog;
using Spectre.Console;
using Spectre.Console.Cli;

namespace SelmeZa.CLI;

public static class Program
{
    /// <summary>
    /// Holds the two halves of the command line. Startup is parsed by IStartupArguments, and
    /// Application is what the Spectre parser sees.
    /// </summary>
    private class ProgramArguments(string[] startupArgs, string[] appArgs)
    {
        public readonly string[] Startup = startupArgs;
        public readonly string[] Application = appArgs;
    }

    /// <summary>
    /// Set once in Main before either container is built. ParseStartupArguments and OnBuildFinished
    /// take no argument list and read it from here, so both must run after it is assigned.
    /// </summary>
    private static ProgramArguments __Arguments;

    /// <summary>
    /// Returns 1 when the platform or administrator check fails, and
    /// ConstLib.GENERAL_ERROR_EXIT_CODE (-1) for any exception caught below. Otherwise it returns
    /// the exit code of the command that ran.
    /// </summary>
    private static async Task<int> Main(string[] args)
    {
        try
        {
            // No services or logger exist yet at this point, so failures here are written straight
            // to the console with AnsiConsole.
            if (!PlatformVersionHelper.IsWindows10OrWindows11())
            {
                AnsiConsole.MarkupLineInterpolated($"[red] Error: {ConstLib.PROJECT_NAME} requires Windows 10 or later. [/]");
                return 1;
            }

            // The permissions service is constructed directly because no container has been built
            // yet.
            if (new WinUserPermissionsService().IsAdministrator() is false)
            {
                AnsiConsole.WriteLine(Str.Get(StrId.CLI_Error_Administrator_Required, ConstLib.PROJECT_NAME));

                return 1;
            }

            // Startup arguments are separated from application arguments first, because both
            // service setups and the logger read them before the command line reaches
            // Spectre.Console.Cli.
            __Arguments = AddWinPEDefaults(ParseArgs(args));

            // TypeRegistrar receives the unbuilt full service collection together with
            // OnBuildFinished. OnBuildFinished works against an ITypeResolver to finish the setup
            // that needs resolved services.
            TypeRegistrar registrar = new TypeRegistrar(SetupServices(), OnBuildFinished);

            // This runs before app.Configure and RunAsync so that Log.Logger is replaced before
            // the startup line below is logged; the provider it returns is used only for logging
            // setup and is discarded.
            RegisterRequiredServices();

            var app = new CommandApp(registrar);

            app.Configure(config =>
            {
                // With ValidateExamples, every WithExample and AddExample below has to be a
                // command line that parses against the commands' option templates. An option
                // renamed in ConstLib without matching its CommandOption attribute breaks that
                // validation.
                config.ValidateExamples();
                // With PropagateExceptions, parse and command failures reach the catch blocks
                // below instead of being printed by Spectre.Console.Cli, so exit codes and
                // messages stay under this method's control.
                config.PropagateExceptions();
                // An option the command does not know is an error, not silently ignored.
                config.UseStrictParsing();

                config.SetApplicationVersion(Assembly.GetEntryAssembly().GetName().Version.ToString(3));
                config.SetApplicationName($"{ConstLib.PROJECT_EXE}.exe");

                // Command names come from ConstLib, the same constants HandleInputCommandError
                // compares the first argument against.
                config.AddCommand<ListDrivesCommand>(ConstLib.LIST_COMMAND)
                    .WithDescription(Str.Get(StrId.CLI_List_Description))
                    .WithExample(ConstLib.LIST_COMMAND);

                config.AddCommand<InfoCommand>(ConstLib.INFO_COMMAND)
                    .WithDescription(Str.Get(StrId.CLI_Info_Description))
                    .WithExample(ConstLib.INFO_COMMAND, ConstLib.DEVICE_1)
                    .WithExample(ConstLib.INFO_COMMAND, ConstLib.DEVICE_1, ConstLib.JSON_OUTPUT)
                    .WithExample(ConstLib.INFO_COMMAND, ConstLib.DEVICE_1, ConstLib.INTERACTIVE_SHORT)
                    .WithExample(ConstLib.INFO_COMMAND, ConstLib.DEVICE_1, ConstLib.INTERACTIVE_SHORT,
                        ConstLib.JSON_OUTPUT_SHORT);

                // The -b and -c values are written as strings such as 500M and 1T, since
                // ByteOffset and ByteCount are string options in RangeCommandSettings.
                config.AddCommand<CloneCommand>(ConstLib.CLONE_COMMAND)
                    .WithDescription(Str.Get(StrId.CLI_Clone_Description))
                    .WithExample(ConstLib.CLONE_COMMAND, ConstLib.DEVICE_1, ConstLib.DEVICE_3)
                    .WithExample(ConstLib.CLONE_COMMAND, ConstLib.SOURCE, ConstLib.DEVICE_1, ConstLib.TARGET,
                        ConstLib.DEVICE_3)
                    .WithExample(ConstLib.CLONE_COMMAND, ConstLib.DEVICE_3, ConstLib.DEVICE_4, ConstLib.BUFFER, "500M",
                        ConstLib.COMPRESSED, "1T", "-m")
                    .WithExample(ConstLib.CLONE_COMMAND, ConstLib.SOURCE, ConstLib.DEVICE_3, ConstLib.TARGET,
                        ConstLib.DEVICE_4, ConstLib.BUFFER, "500M", ConstLib.COMPRESSED, "1T", ConstLib.HASH_SHORT, "SHA1");

                // The backup examples cover .raw, .zip and .zst targets and a bare folder. The
                // share example wraps its UNC path in quotes because the path holds a space, and
                // CommonPathParser trims those quotes off again.
                config.AddCommand<BackupCommand>(ConstLib.BACKUP_COMMAND)
                    .WithDescription(Str.Get(StrId.CLI_Backup_Description))
                    .WithExample(ConstLib.BACKUP_COMMAND, ConstLib.DEVICE_1, "E:\\myfolder\\backup.raw")
                    .WithExample(ConstLib.BACKUP_COMMAND, ConstLib.DEVICE_1, "E:\\myfolder\\backup.zip")
                    .WithExample(ConstLib.BACKUP_COMMAND, ConstLib.DEVICE_1, "E:\\myfolder\\backup.zst")
                    .WithExample(ConstLib.BACKUP_COMMAND, ConstLib.SOURCE, ConstLib.DEVICE_1, ConstLib.TARGET,
                        "E:\\folder\\")
                    .WithExample(ConstLib.BACKUP_COMMAND, ConstLib.DEVICE_1, "E:\\folder\\backup.zip", ConstLib.BUFFER,
                        "1M", ConstLib.COMPRESSED, "10G", ConstLib.ZIP, ConstLib.SPLIT, "2G")
                    .WithExample(ConstLib.BACKUP_COMMAND, ConstLib.DEVICE_1, "E:\\folder\\backup.zst", ConstLib.BUFFER,
                        "3M", ConstLib.HASH, ConstLib.HASH_SHA1)
                    .WithExample(ConstLib.BACKUP_COMMAND, ConstLib.DEVICE_1, "E:\\folder\\backup.zip", ConstLib.BUFFER,
                        "1M", ConstLib.COMPRESSED, "20G", ConstLib.ZIP_SHORT, ConstLib.SPLIT_SHORT, "2G",
                        ConstLib.HASH_SHORT, ConstLib.HASH_SHA512)
                    .WithExample(ConstLib.BACKUP_COMMAND,
                        ConstLib.SOURCE, ConstLib.DEVICE_2,
                        ConstLib.TARGET, "\"\\\\nas\\my dir\\backup.zst\"",
                        "--share-user", "corp\\operator",
                        "--share-pass", "P@ssw0rd!");

                // The restore examples mirror backup with the source and target swapped. The
                // --mount example restores a raw image and then mounts the target.
                config.AddCommand<RestoreCommand>(ConstLib.RESTORE_COMMAND)
                    .WithDescription(Str.Get(StrId.CLI_Restore_Description))
                    .WithExample(ConstLib.RESTORE_COMMAND, "E:\\folder\\backup.raw", ConstLib.DEVICE_3)
                    .WithExample(ConstLib.RESTORE_COMMAND, "E:\\folder\\backup.zip", ConstLib.DEVICE_3, ConstLib.BUFFER,
                        "1G")
                    .WithExample(ConstLib.RESTORE_COMMAND, "E:\\folder\\backup.zst", ConstLib.DEVICE_3)
                    .WithExample(ConstLib.RESTORE_COMMAND, ConstLib.SOURCE, "E:\\folder\\backup.zip", ConstLib.TARGET,
                        ConstLib.DEVICE_3, ConstLib.BUFFER, "1G", ConstLib.COMPRESSED, "1T", ConstLib.HASH_SHORT, "sha512")
                    .WithExample(ConstLib.RESTORE_COMMAND, ConstLib.SOURCE, "E:\\folder\\backup.raw", ConstLib.TARGET,
                        ConstLib.DEVICE_3, ConstLib.MOUNT)
                    .WithExample(ConstLib.RESTORE_COMMAND, "\"\\\\10.0.0.3\\my dir\\backup.zip\"", ConstLib.DEVICE_3,
                        "--share-user", "corp\\operator",
                        "--share-pass", "P@ssw0rd!");

                // Erase registration is kept in its own public method, which works on any
                // IConfigurator.
                AddEraseCommand(config);

                // Top-level examples shown by the root help: list, then --help for each command
                // that takes arguments.
                config.AddExample(ConstLib.LIST_COMMAND);
                config.AddExample(ConstLib.INFO_COMMAND, ConstLib.HELP_SYMBOL);
                config.AddExample(ConstLib.CLONE_COMMAND, ConstLib.HELP_SYMBOL);
                config.AddExample(ConstLib.BACKUP_COMMAND, ConstLib.HELP_SYMBOL);
                config.AddExample(ConstLib.RESTORE_COMMAND, ConstLib.HELP_SYMBOL);
                config.AddExample(ConstLib.ERASE_COMMAND, ConstLib.HELP_SYMBOL);

                // The styles are assigned on config.Settings before CLIHelpProvider is constructed
                // from that same settings object.
                config.Settings.HelpProviderStyles = CliHelper.Style;
                config.SetHelpProvider(new CLIHelpProvider(config.Settings));
            });

            // The raw arguments are logged, including the startup section. MaskSharePassword
            // replaces any --share-pass value with asterisks first.
            Log.Logger.Information("STARTUP ARGUMENTS => " + MaskSharePassword(args));

            // Only CommandAppException is handled here. Because exceptions propagate, any other
            // failure inside a command falls through to the outer catch blocks.
            try
            {
                // Only the application part of the arguments is expanded and parsed; anything
                // after the startup separator never reaches the command parser.
                return await app.RunAsync(ArgumentsExpander.Expand(__Arguments.Application));
            }
            catch (CommandAppException exception)
            {
                // The raw args are passed, not the expanded ones, so the hints match what the user
                // actually typed, including any startup section.
                HandleInputCommandError(exception, args);

                // After the hints are printed, a parse failure gives the same exit code as any
                // other error.
                return ConstLib.GENERAL_ERROR_EXIT_CODE;
            }
        }
        catch (ApplicationException e)
        {
            // ApplicationException is the only case that also prints the full exception with its
            // stack trace.
            AnsiConsole.MarkupLineInterpolated($":red_circle: [red] Error: [/]{e.Message}");
            AnsiConsole.WriteException(e);
            return ConstLib.GENERAL_ERROR_EXIT_CODE;
        }
        catch (FileNotFoundException e)
        {
            // The exception message is embedded in a "File ... not found" line.
            AnsiConsole.MarkupLineInterpolated($" [red] Error: File {e.Message} not found[/]");
            return ConstLib.GENERAL_ERROR_EXIT_CODE;
        }
        catch (Exception e) when (e is DeviceNotFoundException or DeviceLockedException or ParseBytesException)
        {
            // Device lookup, device lock and byte-size parsing failures show only their message,
            // with no stack trace.
            AnsiConsole.MarkupLineInterpolated($"[red]Error: [/]{e.Message}");
            return ConstLib.GENERAL_ERROR_EXIT_CODE;
        }
        catch (Exception e)
        {
            // Any remaining exception is reported as a global error with its message only.
            AnsiConsole.MarkupLineInterpolated($":red_circle: [red] Global error: [/] {e.Message}");
            return ConstLib.GENERAL_ERROR_EXIT_CODE;
        }
    }

    /// <summary>
    /// The examples show three kinds of erase line. The first overwrites with a hex pattern through
    /// -p/--pattern, optionally with -e overwrite or --yes. The second formats with --format exfat
    /// or ntfs, optionally followed by --mount. The third limits a pattern to a byte range with -b
    /// and -c.
    /// </summary>
    public static void AddEraseCommand(IConfigurator config)
    {
        config.AddCommand<EraseCommand>(ConstLib.ERASE_COMMAND)
            .WithDescription(Str.Get(StrId.CLI_Erase_Description))
            .WithExample(ConstLib.ERASE_COMMAND, ConstLib.DEVICE_3, ConstLib.PASS_PATTERN_SHORT, "FF")
            .WithExample(ConstLib.ERASE_COMMAND,
                ConstLib.TARGET, ConstLib.DEVICE_3,
                ConstLib.PASS_PATTERN, "FF")
            .WithExample(ConstLib.ERASE_COMMAND, ConstLib.DEVICE_3, ConstLib.ERASE_ALGORITHM_PARAMETER,
                ConstLib.ERASE_ALGORITHM_OVERWRITE, ConstLib.PASS_PATTERN_SHORT, "FF")
            .WithExample(ConstLib.ERASE_COMMAND, ConstLib.DEVICE_3, ConstLib.PASS_PATTERN_SHORT, "FF",
                ConstLib.IGNORE_WARNING)
            .WithExample(ConstLib.ERASE_COMMAND, ConstLib.DEVICE_2, ConstLib.FORMAT_COMMAND, "exfat")
            .WithExample(ConstLib.ERASE_COMMAND, ConstLib.DEVICE_2, ConstLib.FORMAT_COMMAND, "ntfs", ConstLib.MOUNT)
            .WithExample(ConstLib.ERASE_COMMAND, ConstLib.DEVICE_3, ConstLib.PASS_PATTERN_SHORT, "9A7B",
                ConstLib.BUFFER, "1G", ConstLib.COMPRESSED, "30G");
    }

    /// <summary>
    /// It runs against the full container. Startup arguments are parsed first, then emulators,
    /// telemetry and the service locator are set up in that order.
    /// </summary>
    private static void OnBuildFinished(ITypeResolver typeResolver)
    {
        if (typeResolver.Resolve(typeof(IStartupArguments)) is
            IStartupArguments startupArgs)
        {
            // The second container built by the registrar has its own IStartupArguments singleton,
            // so the startup arguments are parsed again here; the instance parsed in
            // RegisterRequiredServices is never seen by commands.
            startupArgs.ParseArguments(__Arguments.Startup);
        }

        // Each Try step does nothing when the resolver yields no instance of its type, so a
        // missing registration is skipped silently rather than raising an error.
        TryRegisterEmulators(typeResolver);
        TryInitializeTelemetryService(typeResolver);
        TryInitializeApplicationServiceLocator(typeResolver);
    }

    private static void TryInitializeApplicationServiceLocator(ITypeResolver typeResolver)
    {
        // It stores the full container's provider, giving static code access to the same services
        // the commands receive.
        if (typeResolver.Resolve(typeof(IServiceProvider)) is IServiceProvider serviceProvider)
            ApplicationServiceLocator.Services = serviceProvider;
    }

    private static void TryRegisterEmulators(ITypeResolver typeResolver)
    {
        if (typeResolver.Resolve(typeof(IEmulatorService)) is IEmulatorService emulatorService)
            emulatorService.RegisterEmulators();
    }

    private static void TryInitializeTelemetryService(ITypeResolver typeResolver)
    {
        if (typeResolver.Resolve(typeof(ITelemetryService)) is ITelemetryService telemetryService)
            telemetryService.Init();
    }

    /// <summary>
    /// Prints up to three parts: the parser error, a hint pointing to help or to the command list,
    /// and a tip when "net use" appears among the arguments.
    /// </summary>
    private static void HandleInputCommandError(CommandAppException exception, string[] args)
    {
        // args is never empty here, because Spectre.Console.Cli with no arguments shows help
        // rather than throwing CommandAppException.
        string firstArg = args[0].ToLower();
        // The result chooses between the per-command help hint and the list of available commands.
        // It also decides whether the parser message is suppressed for a bare command.
        bool isCommandWithArgs = CliHelper.IsCommandWithArgs(firstArg);

        // A bare command that takes arguments, such as "backup" alone, gets only the help hint
        // below, not the parser message.
        if (!isCommandWithArgs || args.Length > 1)
        {
            // Backup and restore take paths, so the error is followed by a suggestion about
            // quoting paths that contain spaces.
            if (firstArg is ConstLib.BACKUP_COMMAND or ConstLib.RESTORE_COMMAND)
            {
                // The text is built as a plain string and parsed as markup, so the style tag
                // passed to Str.Get is applied to the suggestion.
                AnsiConsole.MarkupLine(
                    $"{Environment.NewLine}[red]Error:[/] {exception.Message}{Environment.NewLine}{Str.Get(StrId.CLI_Error_Quotes_Suggestion, "[aquamarine3]")}");
            }
            else
            {
                // MarkupLineInterpolated escapes the interpolated message, so brackets in the
                // parser text print literally.
                AnsiConsole.MarkupLineInterpolated($"{Environment.NewLine}[red]Error:[/] {exception.Message}");
            }
        }

        if (isCommandWithArgs)
        {
            // The hint names the executable and the first argument as typed, lowered. For example,
            // "Backup" becomes backup.
            AnsiConsole.MarkupLine($"{Environment.NewLine}{Str.Get(StrId.CLI_Error_Command_Help, "[aquamarine3]", $"{ConstLib.PROJECT_EXE}.exe", firstArg)}");
        }
        else
        {
            AnsiConsole.MarkupLine(
                $"{Environment.NewLine}{Str.Get(StrId.CLI_Error_Available_Commands, "[aquamarine3]", $"{ConstLib.PROJECT_EXE}.exe")}");
        }

        // The loop stops one short of the end because each check reads the following argument as
        // well.
        for (int i = 0; i < args.Length - 1; i++)
        {
            // Both words are compared exactly and case-sensitively, so only lowercase "net use" as
            // two separate arguments triggers the tip.
            if (args[i] == AppConst.NET_COMMAND && args[i + 1] == AppConst.NET_SUBCOMMAND)
            {
                AnsiConsole.MarkupLine(
                    $"{Environment.NewLine}{Str.Get(StrId.CLI_Tip_NetUse_In_Arguments, "[aquamarine3]", $"{ConstLib.PROJECT_EXE}.exe")}");

                // The tip is printed once, even if "net use" appears more than once.
                break;
            }
        }
    }

    /// <summary>
    /// It works on a copy, so the args array that HandleInputCommandError later reads stays
    /// unchanged.
    /// </summary>
    private static string MaskSharePassword(string[] args)
    {
        string[] masked = (string[])args.Clone();

        for (int i = 0; i < masked.Length; i++)
        {
            // Matching is case-insensitive. For ["--share-pass","x"], i is advanced past the
            // value, giving ["--share-pass","***"]. A trailing --share-pass with nothing after it
            // is left as is.
            if (string.Equals(masked[i], ConstLib.SHARE_PASSWORD, StringComparison.OrdinalIgnoreCase) && i + 1 < masked.Length)
                masked[++i] = "***";
            else if (masked[i].StartsWith(ConstLib.SHARE_PASSWORD + "=", StringComparison.OrdinalIgnoreCase)
                     || masked[i].StartsWith(ConstLib.SHARE_PASSWORD + ":", StringComparison.OrdinalIgnoreCase))
                masked[i] = masked[i][..(ConstLib.SHARE_PASSWORD.Length + 1)] + "***";
        }

        // Arguments are joined with single spaces, so the logged line does not reproduce the
        // original shell quoting.
        return string.Join(" ", masked);
    }

    /// <summary>
    /// Array.IndexOf matches the separator exactly and case-sensitively, and only its first
    /// occurrence splits the arguments.
    /// </summary>
    private static ProgramArguments ParseArgs(string[] args)
    {
        // Example: "backup d1 x.zst --startup-args a b" gives application ["backup","d1","x.zst"]
        // and startup ["a","b"].
        int separatorIndex = Array.IndexOf(args, ConstLib.STARTUP_LONG_ARG);

        // Without a separator, every argument belongs to the application and the startup part is
        // empty.
        if (separatorIndex < 0) // missing "--startup-args"
            return new ProgramArguments([], args);

        // A trailing separator with nothing after it is dropped, so the startup array is empty
        // rather than the range being out of bounds.
        if (separatorIndex == args.Length - 1) // "--startup-args" is the last arg
            return new ProgramArguments([], args[..^1]);

        // The separator itself lands in neither array. For example, ["a","--startup-args","b"]
        // gives application ["a"] and startup ["b"].
        return new ProgramArguments(args[(separatorIndex + 1)..], args[..separatorIndex]);
    }

    /// <summary>
    /// It returns a new ProgramArguments rather than changing the one passed in.
    /// </summary>
    private static ProgramArguments AddWinPEDefaults(ProgramArguments arguments)
    {
        // The startup arguments gain WinPE defaults when the tool runs under WinPE; the
        // application arguments are left unchanged.
        string[] startupArguments = WinPEStartupArguments.WithDefaults(
            arguments.Startup,
            WinPEService.IsWinPEEnvironment());

        return new ProgramArguments(startupArguments, arguments.Application);
    }

    private static ServiceProvider RegisterRequiredServices()
    {
        ServiceProvider provider = RegisterDIService();

        // The order matters: the logger configuration reads directories that can depend on the
        // parsed startup arguments, so parsing must come first.
        ParseStartupArguments(provider);

        // Log.Logger is replaced here, using directories read from the small container's
        // IDirectoriesService.
        SetupSerilog(provider);

        return provider;
    }

    /// <summary>
    /// This container holds only what parsing the startup arguments and locating log directories
    /// need. Its IStartupArguments instance is separate from the one in the full container.
    /// </summary>
    private static ServiceProvider RegisterDIService()
    {
        ServiceCollection services = new();

        // Both containers route Microsoft logging through Serilog, so ILogger output ends up in
        // the same sink as Log.Logger.
        services.AddLogging(config => config.ClearProviders().AddSerilog());
        // The full container uses the same resources path, so both resolve localized strings from
        // the same location.
        services.AddLocalization(options => options.ResourcesPath = "Properties");

        services.AddSingleton<IFileInfoService, FileInfoService>();
        services.AddSingleton<IFileOperation, WinFileOperationService>();
        services.AddSingleton<IDirectoriesService, DirectoriesService>();
        services.AddSingleton<IInformationService, InformationService>();
        services.AddSingleton<IRegistryService, RegistryService>();
        services.AddSingleton<IStartupArguments, StartupArguments>();
        services.AddSingleton<ICommandLineArgumentParser, CommandLineArgumentParser>();

        return services.BuildServiceProvider();
    }

    private static void ParseStartupArguments(ServiceProvider provider)
    {
        IStartupArguments startupArguments = provider.GetRequiredService<IStartupArguments>();
        startupArguments.ParseArguments(__Arguments.Startup);
    }

    private static void SetupSerilog(ServiceProvider provider)
    {
        IDirectoriesService directoriesService = provider.GetRequiredService<IDirectoriesService>();
        // ClientType.CLI is passed so the logger is configured for the command-line client.
        Log.Logger = SerilogConfiguration.GetSerilogLogger(directoriesService, ClientType.CLI);
    }

    /// <summary>
    /// It returns the collection unbuilt, because the TypeRegistrar builds it.
    /// </summary>
    internal static ServiceCollection SetupServices()
    {
        ServiceCollection services = new();

        services.AddLogging(config => config.ClearProviders().AddSerilog());

        // The Add calls run in a fixed order. A service type registered again by a later call is
        // resolved to that later registration.
        services.AddInfrastructure();
        services.AddBL();

        services.AddCommonServices();
        services.AddMiddlewareServices();
        services.AddDataBase();

        services.AddLocalization(options => options.ResourcesPath = "Properties");

        // The console client is a singleton, so every command and process that asks for ICLIClient
        // shares one instance.
        services.AddSingleton<ICLIClient, SpectreConsoleClient>();
        services.AddSingleton<IClientResolver, CLIClientResolver>();
        services.AddSingleton<BackupTargetPathParser>();
        services.AddSingleton<RestoreSourcePathParser>();
        services.AddSingleton<PathIsDriveChecker>();
        services.AddSingleton<DeviceAvailabilityChecker>();
        services.AddSingleton<FoundRunningSanitizes>();
        // Both registrations resolve to the single FoundRunningSanitizes instance, so state seen
        // through either one is shared.
        services.AddSingleton<IRunningSanitizeHandler>((ctx) => ctx.GetRequiredService<FoundRunningSanitizes>());
        services.AddUser();
        // When no ITelemetryService ends up registered, TryInitializeTelemetryService skips Init.
        services.AddTelemetryBL();

        AddInputValidators(services);

        return services;
    }

    private static void AddInputValidators(ServiceCollection services)
    {
        // The validators are singletons shared by every command run, so they must keep no per-call
        // state. Their results can be converted with the ValidateSettings extension.
        services.AddSingleton<IValidator<BackupCommandSettings>, BackupCommandValidator>();
        services.AddSingleton<IValidator<RestoreCommandSettings>, RestoreCommandValidator>();
        services.AddSingleton<IValidator<CloneCommandSettings>, CloneCommandValidator>();
        services.AddSingleton<IValidator<EraseCommandSettings>, EraseCommandValidator>();
    }
}
