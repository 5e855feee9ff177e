/*
 * Removes every PATH entry that contains the application name from the user or machine
 * environment. The raw value is read from the registry, and the filtered list is written back
 * through both Environment.SetEnvironmentVariable and the registry service. Changing the machine
 * target needs administrator rights, which are checked through the information service. Failures
 * are logged and reported as false rather than thrown.
 */
using System.Collections.Generic;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using System;
using SelmeZa.Installer.Common;
using SelmeZa.Installer.Helpers;
using Microsoft.Win32;

namespace SelmeZa.Installer.Services;

public class EnvironmentVariableService : BaseService
{
    private readonly IRegistryService __RegistryService;
    private readonly IInformationService __InformationService;

    public EnvironmentVariableService(IRegistryService registryService, IInformationService informationService)
    {
        __RegistryService = registryService;
        __InformationService = informationService;
    }

    /// <summary>
    /// Removes product paths from path variables
    /// </summary>
    public bool RemoveProductFromPath(EnvironmentVariableTarget environmentVariableTarget = EnvironmentVariableTarget.User)
    {
        try
        {
            // The Machine target reads the system environment key under the local machine hive;
            // other targets read the current user's Environment key.
            using var key = environmentVariableTarget == EnvironmentVariableTarget.Machine
                ? Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment")
                : Registry.CurrentUser.OpenSubKey("Environment");
            // DoNotExpandEnvironmentNames keeps entries such as %SystemRoot%\system32 unexpanded,
            // so they are written back in their stored form. A missing key or value returns false
            // and changes nothing.
            var path = key?.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames) as string;
            if (path == null)
            {
                return false;
            }

            var arrPath = new List<string>();
            var arrAppPath = new List<string>();

            foreach (var p in path.Split(';'))
            {
                if (p.IsEmpty())
                {
                    continue;
                }

                // Trailing backslashes are trimmed from kept entries too, and the name match
                // ignores case. Example: "C:\Windows;;C:\Tools\SelmeZa\bin\" becomes "C:\Windows",
                // dropping both the empty entry and the product entry.
                var cleanedPath = p.TrimEnd('\\');

                if (cleanedPath.Contains(Constants.AppName, StringComparison.OrdinalIgnoreCase))
                {
                    arrAppPath.Add(cleanedPath);
                }
                else
                {
                    arrPath.Add(cleanedPath);
                }
            }

            if (arrAppPath.Count > 0)
            {
                Log($"Removing {arrAppPath.Count} {Constants.AppName} paths from {environmentVariableTarget} environment: {string.Join(", ", arrAppPath)}");
            }

            var updatedPath = string.Join(';', arrPath);

            if (environmentVariableTarget == EnvironmentVariableTarget.User)
            {
                Environment.SetEnvironmentVariable("PATH", updatedPath, environmentVariableTarget);
                __RegistryService.TryUpdatePathInRegistry(updatedPath, false);
            }
            else
            {
                // Without administrator rights, the exception thrown here is caught below and the
                // method returns false.
                if (!__InformationService.IsAdministrator())
                {
                    throw new UnauthorizedAccessException("Administrator rights are required to modify system environment variables.");
                }

                Environment.SetEnvironmentVariable("PATH", updatedPath, environmentVariableTarget);
                __RegistryService.TryUpdatePathInRegistry(updatedPath, true);
            }

            return true;
        }
        catch (Exception error)
        {
            Log("Error removing SelmeZa from PATH: " + error.Message);
            return false;
        }
    }

    public bool RemoveProductFromAllPaths()
    {
        // Both targets are always processed, because each call runs before the results are
        // combined; the result is true only when both succeed.
        var ok1 = RemoveProductFromPath(EnvironmentVariableTarget.User);
        var ok2 = RemoveProductFromPath(EnvironmentVariableTarget.Machine);

        return ok1 && ok2;
    }
}
