/*
 * Starts programs with administrator rights and reports whether any running process name contains
 * a given substring, ignoring processes whose name contains the installer's own name.
 */
using System.Diagnostics;
using System.Linq;
using SelmeZa.Installer.Common;
using SelmeZa.Installer.Services;

namespace SelmeZa.Installer.Helpers;

public class ProcessHelperService : BaseService
{
    /// <summary>
    /// The "runas" verb with shell execute requests elevation; a refused prompt throws, which is
    /// logged and reported as false.
    /// </summary>
    public bool StartElevatedProcess(string fileName, string arguments = "") {
        var startInfo = new ProcessStartInfo {
            FileName = fileName, UseShellExecute = true, Verb = "runas", Arguments = arguments
        };

        try {
            return !(Process.Start(startInfo) is null);
        }
        catch (System.Exception exception) {
            Log("Failed to start process: " + exception.Message);
            return false;
        }
    }

    public bool IsApplicationProcesses(string substring) {
        return Process.GetProcesses().Any(process => process.ProcessName.Contains(substring) && !process.ProcessName.Contains(Constants.InstallerName));
    }
}
