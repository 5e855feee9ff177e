/*
 * Checks that the installer can write to the install folder. If it cannot, the installer restarts
 * itself elevated, with its original arguments plus markers for elevation and the install
 * location, and ends the current process. The write check creates the folder if needed, then
 * writes and deletes an empty file with a random name. The caller's StringBuilder is extended in
 * place with the added arguments.
 */
using SelmeZa.Installer.Common;
using SelmeZa.Installer.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace SelmeZa.Installer.Services;

public class ProcessElevationService : BaseService
{
    private readonly ProcessHelperService __ProcessHelperService;

    public ProcessElevationService(ProcessHelperService processHelperService)
    {
        __ProcessHelperService = processHelperService;
    }

    public void EnsureProcessPermissions(StringBuilder runArguments, string installLocation)
    {
        if (string.IsNullOrWhiteSpace(installLocation))
        {
            Log("Can't check install location");
            return;
        }

        if (!HasWritePermission(installLocation))
        {
            Log($"The installer do not have permissions to application directory => {installLocation}. Rerun.");
            AppendCommandLineArgs(runArguments, installLocation);
            var arguments = runArguments.ToString();
            Log($"Rerun installer with arguments => {arguments}");
            __ProcessHelperService.StartElevatedProcess(Environment.ProcessPath, arguments);
            // This instance ends with exit code 0 right after requesting the elevated process, so
            // the caller's code after EnsureProcessPermissions does not run on this path.
            Environment.Exit(0);
        }
        else
        {
            Log("The installer has write permissions to the installation folder.");
        }
    }

    private void AppendCommandLineArgs(StringBuilder runArguments, string installLocation)
    {
        var commandLineArgs = Environment.GetCommandLineArgs();
        if (commandLineArgs.Length > 1)
        {
            // Argument zero is the program path, so only the remaining arguments are passed on,
            // joined by spaces and quoted again where needed.
            runArguments.Append($" {string.Join(' ', commandLineArgs.Skip(1).Select(QuoteArgument))}");
        }

        runArguments.AppendWithAsArgument("Elevated");
        runArguments.AppendWithAsArgument($"InstallLocation:\"{installLocation}\"");
    }

    /// <summary>
    /// Quotes an argument by the usual Windows command-line rules: backslashes are doubled only
    /// before a quote or the closing quote, and each embedded quote is escaped. Example: C:\a b\
    /// becomes "C:\a b\\", and say "hi" becomes "say \"hi\"". An empty argument becomes "".
    /// </summary>
    private static string QuoteArgument(string arg)
    {
        // An argument with no space, tab or quote passes unchanged, and any backslashes in it stay
        // as they are.
        if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
        {
            return arg;
        }

        var quoted = new StringBuilder("\"");
        var backslashes = 0;
        foreach (var c in arg)
        {
            if (c == '\\')
            {
                backslashes++;
                continue;
            }

            // A run of n backslashes before a quote becomes 2n+1, so the quote stays literal;
            // before any other character the run is copied unchanged.
            quoted.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
            quoted.Append(c);
            backslashes = 0;
        }

        quoted.Append('\\', backslashes * 2).Append('"');
        return quoted.ToString();
    }

    private bool HasWritePermission(string folderPath)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(folderPath))
            {
                Log("Can't check permissions. Empty folder name");
                return false;
            }
            
            // Because the directory is created here, a folder that cannot be created also ends in
            // false.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            var tempFileName = Path.Combine(folderPath, Path.GetRandomFileName());
            File.WriteAllBytes(tempFileName, Array.Empty<byte>());
            File.Delete(tempFileName);

            return true;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
        catch (IOException)
        {
            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
