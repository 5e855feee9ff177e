/*
 * Answers questions about the running build: its version, whether the executable carries a
 * specific publisher's signature, whether the process has administrator rights, and whether this
 * is a portable copy. The portable check compares the current process directory with the working
 * directory stored in the application's registry key. Any missing value, any mismatch or any error
 * counts as portable. Version, signature and portable results are cached after the first
 * computation. The portable result uses Lazy for one-time evaluation.
 */
using Microsoft.Win32;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Interfaces;
using SelmeZa.Infrastructure.Updater;
using System;
using System.IO;
using System.Security.Principal;
using System.Text.Json;

namespace SelmeZa.Infrastructure.Services;

public class InformationService : IInformationService
{
    private readonly IRegistryService __RegistryService;
    private readonly IDirectoriesService __DirectoriesService;

    private readonly Lazy<bool> __IsPortableVersionLazy;
    /// <summary>
    /// A null value here, or a missing value in __IsMainExeSigned, means not yet computed.
    /// </summary>
    private Version? __CachedApplicationVersion;
    private bool? __IsMainExeSigned;

    public InformationService(IRegistryService registryService, IDirectoriesService directoriesService)
    {
        __RegistryService = registryService;
        __DirectoriesService = directoriesService;

        __IsPortableVersionLazy = new Lazy<bool>(ComputeIsPortableVersion);
    }

    public Version GetApplicationVersion()
    {
        if (__CachedApplicationVersion != null)
        {
            return __CachedApplicationVersion;
        }

        __CachedApplicationVersion = VersionHandler.Version;
        return __CachedApplicationVersion;
    }

    /// <summary>
    /// A missing process path or any exception from the signature check is cached as false, so the
    /// check is not retried.
    /// </summary>
    public bool IsSigned()
    {
        if (__IsMainExeSigned.HasValue)
        {
            return __IsMainExeSigned.Value;
        }

        try
        {
            string? exePath = Environment.ProcessPath;
            if (exePath == null)
            {
                __IsMainExeSigned = false;
                return false;
            }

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

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public bool IsAdministrator()
    {
        try
        {
            // Not cached: each call reads the current Windows identity. Any failure is read as not
            // an administrator.
            using var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        catch
        {
            return false;
        }
    }

    public bool IsPortableVersion()
    {
        return __IsPortableVersionLazy.Value;
    }

    private bool ComputeIsPortableVersion()
    {
        try
        {
            using RegistryKey? regKey = __RegistryService.OpenApplicationRegistryKey(false);
            string? prevExeLocation = regKey?.GetValue("WorkingDirectory")?.ToString();
            string currentLocation = __DirectoriesService.GetCurrentProcessDirectory();

            if (currentLocation.IsEmpty() || prevExeLocation.IsEmpty())
            {
                return true;
            }

            // Both paths are made absolute and stripped of trailing separators, so C:\App\ and
            // C:\App compare equal. The comparison also ignores case.
            string normalizedPrev = Path.GetFullPath(prevExeLocation!).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string normalizedCurrent = Path.GetFullPath(currentLocation!).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            return !string.Equals(normalizedPrev, normalizedCurrent, StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return true;
        }
    }
}
