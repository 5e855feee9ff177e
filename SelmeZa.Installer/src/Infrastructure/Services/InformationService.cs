using SelmeZa.Common.Interfaces;
using SelmeZa.Infrastructure.Updater;
using SelmeZa.Installer.Interfaces;
using Microsoft.Win32;
using System;
using System.IO;
using System.Runtime.Versioning;
using System.Security.Principal;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Helpers;
#pragma warning disable IDE0058 // Expression value is never used

namespace SelmeZa.Infrastructure.Services
{
    /// <summary>
    /// Results are cached per instance. A value computed once is returned for the life of the
    /// object.
    /// </summary>
    public class InformationService : IInformationService
    {
        private readonly IRegistryService __RegistryService;
        private readonly IDirectoriesService __DirectoriesService;

        private readonly Lazy<bool> __IsPortableVersionLazy;

        private Version __CachedApplicationVersion;
        private bool? __IsMainExeSigned;

        public InformationService(IRegistryService registryService, IDirectoriesService directoriesService)
        {
            __RegistryService = registryService;
            __DirectoriesService = directoriesService;
            // Lazy defaults to thread-safe execution, so the portable check runs at most once even
            // with concurrent callers.
            __IsPortableVersionLazy = new Lazy<bool>(ComputeIsPortableVersion);
        }

        #region Version Management

        /// <summary>
        /// Returns application version
        /// </summary>
        /// <returns>Version instance</returns>
        public Version GetApplicationVersion()
        {
            if (__CachedApplicationVersion != null)
                return __CachedApplicationVersion;

            __CachedApplicationVersion = VersionHandler.Version;

            return __CachedApplicationVersion;
        }

        /// <summary>
        /// Gets whether the main application executable is digitally signed and trusted.
        /// </summary>
        public bool IsSigned()
        {
            // Failures are cached as false too, so one failed check is not retried.
            if (__IsMainExeSigned.HasValue)
                return __IsMainExeSigned.Value;

            try
            {
                // ProcessPath can be null, and that case counts as unsigned.
                string exePath = Environment.ProcessPath;

                if (exePath == null)
                {
                    __IsMainExeSigned = false;

                    return false;
                }

                // Signed here means a verified signer whose simple name equals this publisher
                // string exactly, case included.
                bool isSigned = DigitalSignatureChecker.IsExecutableSigned(exePath, "Torvirix Technology Inc.");

                __IsMainExeSigned = isSigned;

                return isSigned;
            }
            catch
            {
                __IsMainExeSigned = false;

                return false;
            }
        }

        #endregion

        #region Permission Management

        /// <summary>
        /// Checks if the application is running with administrator privileges.
        /// </summary>
        /// <returns>Returns true if the application is running with administrator privileges; otherwise, false.</returns>
        [SupportedOSPlatform("windows")]
        public bool IsAdministrator()
        {
            // Any failure to read the current identity is reported as not running as
            // administrator.
            try
            {
                var wi = WindowsIdentity.GetCurrent();
                var wp = new WindowsPrincipal(wi);
                return wp.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Application type detection

        /// <summary>
        /// Determines whether the application version is portable by comparing the installed working 
        /// directory stored in the registry with the current process directory.
        /// </summary>
        /// <returns>Returns true if the application version is portable; otherwise, false.</returns>
        public bool IsPortableVersion() => __IsPortableVersionLazy.Value;

        #endregion

        /// <summary>
        /// Only an exact match between the registered WorkingDirectory and the current process
        /// directory means installed. A missing key, a missing value, an empty directory or any
        /// exception all count as portable.
        /// </summary>
        private bool ComputeIsPortableVersion()
        {
            try
            {
                // Opening the key goes through GetUserUninstallRegistryKey. That call may create
                // the Uninstall parent key even on this read-only path.
                using var key = __RegistryService.OpenApplicationRegistryKey();

                var workingDirectory = key?.GetValue("WorkingDirectory")?.ToString();
                var currentDirectory = __DirectoriesService.GetCurrentProcessDirectory();

                if (currentDirectory.IsEmpty())
                    return true;

                if (workingDirectory.IsEmpty())
                    return true;

                // Normalize paths (handles trailing slashes, ., and relative paths)
                string normWorking = Path.GetFullPath(workingDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                // For example, "C:\App\" and "c:\app" normalise to the same text once the trailing
                // separators are trimmed and case is ignored.
                string normCurrent = Path.GetFullPath(currentDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                // Case-insensitive comparison (standard for Windows)
                return !string.Equals(normWorking, normCurrent, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return true;
            }
        }
    }
}
