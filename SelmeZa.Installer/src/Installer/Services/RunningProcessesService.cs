/*
 * Reports whether the application's UI process or the "mdcli" process is running, using the
 * process helper from the service provider. The UI check runs first, and only the first match is
 * logged. Any exception is logged and treated as no running processes.
 */
using SelmeZa.Installer.Common;
using System;

namespace SelmeZa.Installer.Services;

public class RunningProcessesService : BaseService
{
    public bool HasAnyRunningProcesses()
    {
        try
        {
            var processHelperService = ServicesProvider.ProcessHelperService.Value;

            if (processHelperService.IsApplicationProcesses(Constants.AppName))
            {
                Log($"UI running processes detected");
            }
            else if (processHelperService.IsApplicationProcesses("mdcli"))
            {
                Log($"CLI running processes detected.");
            }
            else
            {
                Log("Didn't detect any running processes");
                return false;
            }

            return true;
        }
        catch (Exception e)
        {
            Log($"Can't check processes. Error => {e}");
            return false;
        }
    }
}
