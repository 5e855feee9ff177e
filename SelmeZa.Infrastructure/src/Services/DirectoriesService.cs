/*
 * Resolves and caches the application's folders. Logs, data and downloads live under a "SelmeZa"
 * folder in the application data location, alongside the documents, install and process
 * directories. The base location is the DataFolder startup argument when given, otherwise the
 * roaming ApplicationData folder, or the process directory if reading that throws. Each path is
 * computed on first request and kept in a field. The log, data and download getters also make sure
 * their folder exists on every call, rethrow creation failures and require Windows.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using System.Runtime.InteropServices;

namespace SelmeZa.Infrastructure.Services;

public class DirectoriesService : IDirectoriesService
{
    /// <summary>
    /// These are caches for the computed paths; null or empty means not yet computed.
    /// </summary>
    private string? __ProductDirectoryPath = null;
    private string? __LogDirectoryPath = null;
    private string? __DataDirectoryPath = null;
    private string? __DownloadDirectoryPath = null;
    private string? __CurrentProcessDirectory = null;

    private readonly ILogger<DirectoriesService> __Logger;
    private readonly IFileOperation __FileOperation;
    private readonly IRegistryService __RegistryService;
    private readonly IStartupArguments __StartupArguments;

    public DirectoriesService(ILogger<DirectoriesService> logger,
        IFileOperation fileOperation,
        IRegistryService registryService,
        IStartupArguments startupArguments)
    {
        __Logger = logger;
        __FileOperation = fileOperation;
        __RegistryService = registryService;
        __StartupArguments = startupArguments;
    }

    public string GetLogDirectoryPath()
    {
        if (__LogDirectoryPath.IsEmpty())
        {
            __LogDirectoryPath = Path.Combine(GetApplicationDataPath(), "Logs");
        }
        // This runs on every call, not just the first, so a folder deleted while the app runs is
        // recreated before its path is returned.
        EnsureDirectoryCreated(__LogDirectoryPath);
        return __LogDirectoryPath;
    }

    public string GetDataDirectoryPath()
    {
        if (__DataDirectoryPath.IsEmpty())
        {
            __DataDirectoryPath = Path.Combine(GetApplicationDataPath(), "Data");
        }

        EnsureDirectoryCreated(__DataDirectoryPath);
        return __DataDirectoryPath;
    }

    /// <summary>
    /// Throws outside Windows. The result is "&lt;data folder&gt;\SelmeZa" and is cached.
    /// </summary>
    private string GetApplicationDataPath()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            throw new PlatformNotSupportedException("Current platform isn't supported");
        }

        if (__ProductDirectoryPath.IsEmpty() is false)
        {
            return __ProductDirectoryPath ?? string.Empty;
        }

        // Example: with no DataFolder argument and an ApplicationData folder of "<AppData>", this
        // gives "<AppData>\SelmeZa", and the log getter then returns "<AppData>\SelmeZa\Logs".
        var applicationDataFolder = GetApplicationDataFolder();
        __ProductDirectoryPath = Path.Combine(applicationDataFolder, "SelmeZa");
        return __ProductDirectoryPath;
    }

    private string GetApplicationDataFolder()
    {
        try
        {
            // A DataFolder argument with text takes precedence over the per-user location, so
            // logs, data and downloads all go under it.
            return __StartupArguments.DataFolder.HasText()
               ? __StartupArguments.DataFolder
               : Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }
        catch (Exception e)
        {
            __Logger.LogWarning(e, "Failed to get ApplicationData folder, falling back to current process directory");
            // This fallback puts the product folder under the process directory.
            return GetCurrentProcessDirectory();
        }
    }

    private void EnsureDirectoryCreated(string path)
    {
        if (path.IsEmpty())
        {
            return;
        }

        try
        {
            // Existing folders return early; otherwise CreateDirectory also creates any missing
            // parent folders.
            if (__FileOperation.IsDirectoryExistsFast(path))
            {
                return;
            }
            Directory.CreateDirectory(path);
        }
        catch (Exception e)
        {
            __Logger.LogInformation($"Can't create directory. Error => {e}");
            // The error is rethrown after logging, so the calling getter fails instead of
            // returning a path that doesn't exist.
            throw;
        }
    }

    public string GetDownloadPath()
    {
        if (__DownloadDirectoryPath.IsEmpty())
        {
            __DownloadDirectoryPath = Path.Combine(GetApplicationDataPath(), "Downloads");
        }
        EnsureDirectoryCreated(__DownloadDirectoryPath);
        return __DownloadDirectoryPath;
    }

    public string GetDocumentsPath()
    {
        // Unlike the other getters, this path is neither cached nor created.
        return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    }

    public string GetInstallDirectoryPath()
    {
        try
        {
            using var registryKey = __RegistryService.OpenApplicationRegistryKey(false);
            var updatedDirectoryPath = registryKey?.GetValue("WorkingDirectory")?.ToString();
            // A missing key, a missing or empty WorkingDirectory value, or any registry error all
            // fall back to the process directory.
            return updatedDirectoryPath.IsEmpty() ?
                GetCurrentProcessDirectory() :
                updatedDirectoryPath;
        }
        catch (Exception e)
        {
            __Logger.LogInformation($"Can't get install directory. Error => {e}");
            return GetCurrentProcessDirectory();
        }
    }

    public string GetCurrentProcessDirectory()
    {
        // An empty result from a failed computation does not count as cached, so the next call
        // tries again.
        if (__CurrentProcessDirectory.HasText())
        {
            return __CurrentProcessDirectory;
        }

        __CurrentProcessDirectory = ComputeCurrentProcessDirectory();
        __Logger.LogInformation("CurrentProcessDirectory => " + __CurrentProcessDirectory);
        return __CurrentProcessDirectory;
    }

    private string ComputeCurrentProcessDirectory()
    {
        try
        {
            var exePath = Environment.ProcessPath;
            // The exe's own folder is used only when the host is SelmeZa.exe. Any other host
            // falls back to AppContext.BaseDirectory.
            if (exePath.IsEmpty() is false && string.Equals(Path.GetFileName(exePath), "SelmeZa.exe", StringComparison.OrdinalIgnoreCase))
            {
                // GetDirectoryName returns null for a root path, hence the fallback.
                return Path.GetDirectoryName(exePath) ?? AppContext.BaseDirectory;
            }

            return AppContext.BaseDirectory;
        }
        catch (Exception e)
        {
            __Logger.LogError($"Can't get process directory. Error => {e}");
            return string.Empty;
        }
    }
}
