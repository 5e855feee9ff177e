/*
 * Starts a command-line executable in an elevated, maximized cmd.exe window that stays open after
 * the command ends. TryStartCLI checks the inputs and the file, then hands off to RunScript.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using System.Diagnostics;

namespace SelmeZa.Infrastructure.Services;

public class CLIService : ICLIService
{
    private readonly ILogger<CLIService> __Logger;
    
    private const string CMD_EXE_NAME = "cmd.exe";

    public CLIService(ILogger<CLIService> logger)
    {
        __Logger = logger;
    }

    public bool TryStartCLI(string exePath, string exeDirectory, string additionalArguments)
    {
        if (exePath.IsEmpty() || exeDirectory.IsEmpty())
        {
            __Logger.LogInformation("CLI exe path or directory is empty");
            return false;
        }

        // If exePath is already rooted, Path.Combine returns it unchanged, and exeDirectory then
        // only serves as the working directory.
        var cliPath = Path.Combine(exeDirectory, exePath);
        if (File.Exists(cliPath) is false)
        {
            __Logger.LogInformation("Can't find cli exe file. Path => " + cliPath);
            return false;
        }

        // A true result means only that the file was found. Any failure to start the process is
        // swallowed in RunScript.
        RunScript(exeDirectory, cliPath, additionalArguments);
        return true;
    }

    private void RunScript(string workingDirectory, string scriptPath, string additionalArguments)
    {
        try
        {
            __Logger.LogInformation("Start executing run cli.");

            var arguments = $"\"{scriptPath}\" " + additionalArguments;

            // Используем cmd.exe для выполнения скрипта
            var commandArguments = $"/k \"{arguments}\"";

            // Example: "C:\Tools\cli.exe" with "-v" gives /k ""C:\Tools\cli.exe" -v". The /k
            // switch keeps the console open, and the runas verb, which needs UseShellExecute,
            // requests elevation.
            Process.Start(new ProcessStartInfo(CMD_EXE_NAME, commandArguments)
            {
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Maximized,
                WorkingDirectory = workingDirectory,
                Verb = "runas",
            });
        }
        catch
        {
        }
    }
}
