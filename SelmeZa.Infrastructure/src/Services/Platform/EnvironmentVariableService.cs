/*
 * Adds a folder to the PATH stored for the current user or for the machine, and first removes one
 * stale entry that contains "SelmeZa". AddFolderToPath reads the raw PATH, and
 * ParsePathEnvironmentVariable rebuilds the list of entries. The joined result is then written
 * through SetPathEnvironmentVariable and through IRegistryService, after which
 * BroadcastEnvironmentChange sends a change message. A machine-level change checks
 * IInformationService.IsAdministrator first and reports a refusal as UnauthorizedAccessException,
 * while other failures come back as false.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using System;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Microsoft.Win32;

namespace SelmeZa.Infrastructure.Services.Platform;

[SupportedOSPlatform("windows")]
public class EnvironmentVariableService(ILogger<EnvironmentVariableService> logger, IRegistryService registryService, IInformationService informationService, IDirectoriesService directoriesService)
{
    private readonly ILogger<EnvironmentVariableService> __Logger = logger;
    private readonly IRegistryService __RegistryService = registryService;
    private readonly IInformationService __InformationService = informationService;
    private readonly IDirectoriesService __DirectoriesService = directoriesService;

    /// <summary>
    /// Adds the install directory to the machine PATH and discards the bool result. An install path
    /// without text is skipped, and an UnauthorizedAccessException from a non-administrator caller
    /// propagates out of this method.
    /// </summary>
    public void AddInstallDirectoryToPath()
    {
        string installDirectoryPath = __DirectoriesService.GetInstallDirectoryPath();
        if (installDirectoryPath.HasText())
        {
            _ = AddFolderToPath(installDirectoryPath, EnvironmentVariableTarget.Machine);
        }
    }

    /// <summary>
    /// Returns true only when the environment write, the registry update and the change message
    /// have all run. A folder that is already present is not added twice, but PATH is still
    /// rewritten, which also drops one stale SelmeZa entry.
    /// </summary>
    public bool AddFolderToPath(string folderPath, EnvironmentVariableTarget environmentVariableTarget = EnvironmentVariableTarget.User)
    {
        if (folderPath.IsEmpty())
        {
            return false;
        }

        try
        {
            // Normalize the folder path (remove trailing slashes)
            folderPath = folderPath.TrimEnd('\\');

            // A missing Environment key or Path value yields null, and then nothing is written.
            string? currentPath = GetPathEnvironmentVariable(environmentVariableTarget);

            if (currentPath is null)
            {
                return false;
            }

            // Parse the current PATH to remove old SelmeZa paths and check if folder exists
            var (pathParts, folderExists) = ParsePathEnvironmentVariable(currentPath, folderPath);

            // Add the folder if it doesn't exist
            if (!folderExists)
            {
                pathParts.Add(folderPath);
            }

            // Rebuild the PATH without old SelmeZa paths
            string newPath = string.Join(';', pathParts);

            // Every target other than User, including Process, takes the administrator-checked
            // branch and writes the machine registry value.
            if (environmentVariableTarget == EnvironmentVariableTarget.User)
            {
                // Update the environment variable
                SetPathEnvironmentVariable(newPath, environmentVariableTarget);
                // Update the registry directly
                if (!__RegistryService.TryUpdatePathInRegistry(newPath, false))
                {
                    // SetPathEnvironmentVariable has already run, so returning false leaves that
                    // write in place and skips the change message.
                    __Logger.LogWarning("Failed to update PATH in registry.");
                    return false;
                }
            }
            else
            {
                if (!__InformationService.IsAdministrator())
                {
                    // This is thrown before any write happens, so a refused call leaves PATH
                    // untouched.
                    throw new UnauthorizedAccessException("Administrator rights are required to modify system environment variables.");
                }

                // Update the environment variable
                SetPathEnvironmentVariable(newPath, environmentVariableTarget);
                // Update the registry directly
                if (!__RegistryService.TryUpdatePathInRegistry(newPath, true))
                {
                    // As in the user branch, the environment write done above is not undone when
                    // the registry update fails.
                    __Logger.LogWarning("Failed to update PATH in registry.");
                    return false;
                }
            }

            BroadcastEnvironmentChange();

            return true;
        }
        catch (UnauthorizedAccessException)
        {
            throw; // Re-throw UnauthorizedAccessException for elevation handling
        }
        catch (Exception ex)
        {
            __Logger.LogWarning("Error adding folder to PATH: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Machine and User values are read straight from their registry keys with
    /// DoNotExpandEnvironmentNames, so entries such as %SystemRoot% stay unexpanded and are written
    /// back in that form. Process reads the current process block.
    /// </summary>
    protected virtual string? GetPathEnvironmentVariable(EnvironmentVariableTarget environmentVariableTarget)
    {
        if (environmentVariableTarget == EnvironmentVariableTarget.Process)
        {
            return Environment.GetEnvironmentVariable("PATH", environmentVariableTarget);
        }

        using RegistryKey? key = environmentVariableTarget == EnvironmentVariableTarget.Machine
            ? Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment")
            : Registry.CurrentUser.OpenSubKey("Environment");
        return key?.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames) as string;
    }

    /// <summary>
    /// This is virtual like the getter, so a subclass can replace the real environment write.
    /// </summary>
    protected virtual void SetPathEnvironmentVariable(string path, EnvironmentVariableTarget environmentVariableTarget) =>
        Environment.SetEnvironmentVariable("PATH", path, environmentVariableTarget);

    /// <summary>
    /// Drops empty entries and trims trailing backslashes. Keeps the target folder wherever it
    /// already appears. Removes only the first other entry containing "SelmeZa".
    /// </summary>
    private (List<string> pathParts, bool folderExists) ParsePathEnvironmentVariable(string path, string folderToAdd)
    {
        List<string> pathParts = [];
        bool folderExists = false;
        bool foundOldSelmeZaPath = false;

        // Example: path "C:\Windows;;D:\SelmeZa\old\;C:\Tools\" with folderToAdd "D:\SelmeZa\bin"
        // drops the empty entry and D:\SelmeZa\old, and keeps C:\Windows and C:\Tools. It returns
        // folderExists false, so the caller appends D:\SelmeZa\bin.
        string[] parts = path.Split(';');

        foreach (string part in parts)
        {
            if (part.IsEmpty())
            {
                continue;
            }

            // A drive root such as C:\ becomes C:, and that trimmed form is the one written back.
            string normalizedPart = part.TrimEnd('\\');

            // Check if this is our folder (normalized comparison)
            if (string.Equals(normalizedPart, folderToAdd, StringComparison.OrdinalIgnoreCase))
            {
                // The equality test runs before the SelmeZa test, so the target folder is never
                // the entry that gets removed, and every copy of it is kept.
                folderExists = true;
                pathParts.Add(normalizedPart);
            }
            // Check if this is an old SelmeZa path that should be removed
            else if (!foundOldSelmeZaPath && normalizedPart.Contains("SelmeZa", StringComparison.OrdinalIgnoreCase))
            {
                foundOldSelmeZaPath = true;
                // Skip this path (don't add it to the list) - we'll add the current SelmeZa path later
            }
            else
            {
                // Keep paths that are not SelmeZa-related
                pathParts.Add(normalizedPart);
            }
        }

        return (pathParts, folderExists);
    }

    public void BroadcastEnvironmentChange()
    {
        // The result is discarded, so a failed or timed-out send does not change AddFolderToPath's
        // outcome. SMTO_ABORTIFHUNG and the 5000 ms limit bound how long an unresponsive receiver
        // can hold this call.
        _ = Native.SendMessageTimeout(
            new IntPtr(0xFFFF),
            0x001A,
            IntPtr.Zero,
            "Environment",
            Native.SendMessageTimeoutFlags.SMTO_ABORTIFHUNG,
            5000,
            out _);
    }

    /// <summary>
    /// Of these flags, this class passes only SMTO_ABORTIFHUNG.
    /// </summary>
    private static class Native
    {
        [Flags]
        public enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0000,
            SMTO_BLOCK = 0x0001,
            SMTO_ABORTIFHUNG = 0x0002,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x0008,
        }

        /// <summary>
        /// The W entry point with CharSet.Unicode marshals lParam as a UTF-16 string.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessageTimeoutW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint msg, IntPtr wParam, string lParam,
            SendMessageTimeoutFlags flags, uint timeout, out IntPtr result);
    }
}
