/*
 * Resolves the installer's paths. The application folder is the configured install location, or
 * Constants.AppPath when that is empty, and the executable path adds the app name with ".exe". The
 * directory of the running process is computed once and kept in a field for later calls.
 */
using System;
using System.IO;
using SelmeZa.Common.Extensions;
using SelmeZa.Installer.Common;
using SelmeZa.Installer.Interfaces;

namespace SelmeZa.Installer.Services;

public class DirectoriesService : IDirectoriesService
{
    private readonly ApplicationSettingsService __ApplicationSettingsService;
    private string __CurrentProcessDirectory;

    public DirectoriesService(ApplicationSettingsService applicationSettingsService)
    {
        __ApplicationSettingsService = applicationSettingsService;
    }

    public string GetApplicationFolder()
    {
        return __ApplicationSettingsService.InstallLocation.IsEmpty() ? Constants.AppPath : __ApplicationSettingsService.InstallLocation;
    }

    public string GetApplicationExecutablePath()
    {
        return Path.Combine(GetApplicationFolder(), $"{Constants.AppName}.exe");
    }

    public string GetCurrentProcessDirectory()
    {
        if (__CurrentProcessDirectory.HasText())
        {
            return __CurrentProcessDirectory;
        }
        // If the computation failed, its string.Empty result is stored and, being non-null, is
        // returned as is by later calls.
        return __CurrentProcessDirectory ?? (__CurrentProcessDirectory = ComputeCurrentProcessDirectory());
    }

    private string ComputeCurrentProcessDirectory()
    {
        try
        {
            var processPath = Environment.ProcessPath;

            // When the running file is not the application's own executable, for example an
            // installer with another name, the app context's base directory is used instead of the
            // executable's folder.
            if (processPath.IsEmpty() || !string.Equals(Path.GetFileName(processPath), $"{Constants.AppName}.exe", StringComparison.OrdinalIgnoreCase))
            {
                return AppContext.BaseDirectory;
            }

            return Path.GetDirectoryName(processPath) ?? AppContext.BaseDirectory;
        }
        catch
        {
            return string.Empty;
        }
    }
}
