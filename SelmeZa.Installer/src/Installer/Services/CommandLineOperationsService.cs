/*
 * Runs one windowless job picked from the startup arguments and turns its outcome into the process
 * exit code. The branches are tried in order: help, then update, then the check for a running
 * SelmeZa, then uninstall, and install otherwise. Only the first that matches runs. Every path,
 * including a thrown exception, reaches the finally block, which ends the process through the
 * shutdown service.
 */
using System;
using System.Threading.Tasks;
using SelmeZa.Installer.Helpers;

namespace SelmeZa.Installer.Services;

/// <summary>
/// The installer without a window (/S, /Silent, /NoUI, /?): install, uninstall, update or help.
/// It always ends the process, with 0 on success.
/// </summary>
public class CommandLineOperationsService(
    ApplicationShutdownService applicationShutdownService,
    UninstallService uninstallService,
    UpdateService updateService,
    InstallService installService,
    RunningProcessesService runningProcessesService,
    ConsoleAttachmentService consoleAttachmentService
    ) : BaseService
{
    /// <summary>
    /// The raw string literal drops the indentation of its closing quotes, so the help prints flush
    /// left. Keep new option lines aligned with the others.
    /// </summary>
    private const string HELP_TEXT = """
        SelmeZaSetup [options]

          (no option)             Show the installer window.
          /S, /Silent             Install without a window.
          /D=<folder>             Install into <folder> (also /InstallLocation=<folder>).
          /Uninstall              Uninstall; with /S or /NoUI without a window.
          /RemoveUserData         With /Uninstall: also delete the user data and preferences.
          /Update /S              Rewrite the uninstall entry from the installed SelmeZa.exe.
          /NoUI                   Run the chosen job without a window.
          /TelemetryFileMode      Write telemetry events to a file instead of sending them.
          /?, /h, /help           Show this help.
        """;

    private readonly ApplicationShutdownService __ApplicationShutdownService = applicationShutdownService;
    private readonly UninstallService __UninstallService = uninstallService;
    private readonly UpdateService __UpdateService = updateService;
    private readonly InstallService __InstallService = installService;
    private readonly RunningProcessesService __RunningProcessesService = runningProcessesService;
    private readonly ConsoleAttachmentService __ConsoleAttachmentService = consoleAttachmentService;

    public async Task RunAsync()
    {
        // Starts as failure, so the running-process branch and any exception end with exit code 1
        // without setting it themselves.
        var exitCode = 1;

        try
        {
            if (StartupArguments.Help)
            {
                Console.WriteLine(HELP_TEXT);
                exitCode = 0;
            }
            else if (StartupArguments.Update)
            {
                Log("Command line update.");
                var isUpdated = await __UpdateService.Update();
                Console.WriteLine(isUpdated ? "Update completed." : "[Error] Update failed.");
                exitCode = isUpdated ? 0 : 1;
            }
            else if (__RunningProcessesService.HasAnyRunningProcesses())
            {
                // Only prints: exitCode stays 1, so to the caller a running SelmeZa makes the
                // install or uninstall fail.
                Console.WriteLine("[Error] SelmeZa is currently running. Please close it and run the installer again.");
            }
            // The same choice as the window's start screen: a continued reinstall installs.
            else if (StartupArguments.Uninstall || !StartupArguments.IsReinstall && StartupArguments.ContinueUninstall)
            {
                // In the condition above, && binds tighter than ||. For example, ContinueUninstall
                // true and IsReinstall false uninstall here, while ContinueUninstall true and
                // IsReinstall true fall through to install unless /Uninstall is also given.
                Log("Command line uninstall.");
                // IsReinstall is passed on, so an explicit /Uninstall during a reinstall still
                // runs here, with the reinstall flag set.
                var isUninstalled = await __UninstallService.Uninstall(StartupArguments.IsReinstall, StartupArguments.RemoveUserData, StartupArguments.UninstallReasons);
                Console.WriteLine(isUninstalled ? "Uninstall completed." : "[Error] Uninstall failed.");
                exitCode = isUninstalled ? 0 : 1;
            }
            else
            {
                Log("Command line install.");
                // The boolean result maps to 0 on success and 1 otherwise.
                exitCode = await __InstallService.Install(true) ? 0 : 1;
            }
        }
        catch (Exception e)
        {
            // The full exception goes to the log file, and only its message goes to the console.
            Log($"Command line operation failed. Error => {e}");
            Console.WriteLine("[Error] " + e.Message);
        }
        finally
        {
            // Shutdown calls Environment.Exit, so this method never returns normally, and code
            // after an await of RunAsync does not run.
            __ApplicationShutdownService.Shutdown(exitCode);
        }
    }
}
