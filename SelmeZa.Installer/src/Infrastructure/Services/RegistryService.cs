using System;
using Microsoft.Win32;
using System.Runtime.Versioning;
using System.Security.Principal;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Infrastructure.Updater;

namespace SelmeZa.Infrastructure.Services
{
    /// <summary>
    /// All keys returned here belong to the caller and must be disposed.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class RegistryService : IRegistryService
    {
        /// <summary>
        /// Used for the machine-wide PATH, which needs administrator rights to write.
        /// </summary>
        private const string ENVIRONMENT_REGISTRY_KEY = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
        /// <summary>
        /// Relative to HKEY_CURRENT_USER and used for the per-user PATH.
        /// </summary>
        private const string USER_ENVIRONMENT_REGISTRY_KEY = "Environment";

        /// <summary>
        /// Opens the application registry key for either read-only or writable access.
        /// </summary>
        /// <param name="isWritable">Indicates whether the registry key is opened with write permissions.</param>
        /// <returns>Opened application registry key, or <c>null</c> if it does not exist.</returns>
        public RegistryKey OpenApplicationRegistryKey(bool isWritable = false)
        {
            RegistryKey returnedKey = null;

            try
            {
                // The parent key is disposed on return. The returned subkey is a separate handle
                // and stays valid.
                using var uninstallSubHive = GetUserUninstallRegistryKey();
                returnedKey = uninstallSubHive.OpenSubKey("SelmeZa", isWritable);

                return returnedKey;
            }
            catch
            {
                returnedKey?.Dispose();
                throw;
            }
        }

        public RegistryKey GetUserUninstallRegistryKey()
        {
            RegistryKey uninstallSubKey = null;

            try
            {
                // Goes through HKEY_USERS with the current user's SID rather than
                // HKEY_CURRENT_USER. It throws when no SID is available.
                string currentUserSID = WindowsIdentity.GetCurrent().User?.Value ??
                    throw new Exception("Failed to get the SID of the currently logged-in user.");

                // The registry view follows the process bitness, so a 32-bit process sees the
                // 32-bit view.
                using var usersHive = RegistryKey.OpenBaseKey(RegistryHive.Users, Environment.Is64BitProcess
                    ? RegistryView.Registry64
                    : RegistryView.Registry32);

                using var userSubHive = usersHive.OpenSubKey(currentUserSID, true) ??
                    throw new Exception("Failed to open the HKEY_USERS hive for the current user.");

                // Opened writable. A missing path is then built segment by segment below.
                uninstallSubKey = userSubHive.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\", true);

                if (uninstallSubKey is null)
                {
                    uninstallSubKey = CreateRegistryKeyPath(userSubHive, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\")
                                      ?? throw new Exception("Failed to create uninstall parent key.");
                }

                return uninstallSubKey;
            }
            catch
            {
                uninstallSubKey?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Attempts to update the PATH value in the Windows registry with the specified path.
        /// </summary>
        /// <param name="newPath">New PATH value to set.</param>
        /// <param name="isAdmin">Indicates whether the update should be performed for system-wide environment variables (true for admin, false for user).</param>
        /// <returns>True if the update was successful; otherwise, false.</returns>
        /// <exception cref="ArgumentException">Thrown when the provided new path is null or empty.</exception>
        public bool TryUpdatePathInRegistry(string newPath, bool isAdmin)
        {
            // Empty input throws instead of returning false. A missing environment key returns
            // false, and other registry errors propagate to the caller.
            if (newPath.IsEmpty())
                throw new ArgumentException("PATH value cannot be null or empty", nameof(newPath));

            RegistryKey environmentKey = null;
            string baseEnvKey = isAdmin ? ENVIRONMENT_REGISTRY_KEY : USER_ENVIRONMENT_REGISTRY_KEY;

            try
            {
                if (isAdmin)
                    environmentKey = Registry.LocalMachine.OpenSubKey(baseEnvKey, true);
                else
                    environmentKey = Registry.CurrentUser.OpenSubKey(baseEnvKey, true);

                if (environmentKey == null)
                    return false;


                // Replaces the whole PATH value rather than appending to it. ExpandString keeps
                // %VAR% references unexpanded in the stored value.
                environmentKey.SetValue("PATH", newPath, RegistryValueKind.ExpandString);

                return true;
            }
            finally
            {
                environmentKey?.Dispose();
            }
        }

        /// <summary>
        /// Opens or creates each backslash-separated segment in turn. baseKey is never disposed
        /// here. With no segments, baseKey itself is returned.
        /// </summary>
        private RegistryKey CreateRegistryKeyPath(RegistryKey baseKey, string keyPath)
        {
            string[] parts = keyPath.Split(@"\", StringSplitOptions.RemoveEmptyEntries);
            RegistryKey current = baseKey;
            RegistryKey result = null;

            try
            {
                foreach (string part in parts)
                {
                    var sub = current.OpenSubKey(part, writable: true)
                              ?? current.CreateSubKey(part, writable: true);

                    // Intermediate keys are disposed once the next level is open, so only the
                    // final key stays open.
                    if (current != baseKey)
                        current.Dispose();

                    current = sub;
                }

                result = current;
                return result;
            }
            catch
            {
                // On failure, disposes only the key opened in this method and leaves baseKey to
                // its owner.
                if (current != baseKey)
                    current?.Dispose();
                result?.Dispose();
                throw;
            }
        }
    }
}
