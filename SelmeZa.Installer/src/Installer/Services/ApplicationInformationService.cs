using System;
using System.IO;
using SelmeZa.Common.Extensions;
using SelmeZa.Installer.Interfaces;

namespace SelmeZa.Installer.Services;

public class ApplicationInformationService(
    IDirectoriesService directoriesService,
    IWritableRegistryService writableRegistryService
    ) : BaseService
{
    private readonly IDirectoriesService __DirectoriesService = directoriesService;
    private readonly IWritableRegistryService __WritableRegistryService = writableRegistryService;

    /// <summary>
    /// Installed means the uninstall key exists.
    /// </summary>
    public bool IsApplicationInstalled()
    {
        using var applicationKey = __WritableRegistryService.OpenApplicationRegistryKey();
        return applicationKey is not null;
    }

    /// <summary>
    /// The folder written to the uninstall key at install time, else the folder of this run.
    /// </summary>
    public string GetInstallLocation()
    {
        try
        {
            using var applicationKey = __WritableRegistryService.OpenApplicationRegistryKey();

            if (applicationKey?.GetValue("WorkingDirectory") is string workingDirectory && workingDirectory.HasText())
            {
                return workingDirectory;
            }
        }
        catch (Exception e)
        {
            Log($"Can't read install location from registry. Error => {e.Message}");
        }

        return __DirectoriesService.GetApplicationFolder();
    }

    /// <summary>
    /// Free bytes for the current user on the drive that holds path.
    /// </summary>
    public long GetDiskFreeSpace(string path)
    {
        var root = Path.GetPathRoot(Path.GetFullPath(path));
        return new DriveInfo(root!).AvailableFreeSpace;
    }
}
