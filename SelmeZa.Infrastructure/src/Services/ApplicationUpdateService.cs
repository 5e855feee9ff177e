/*
 * Decides whether update checks may run and whether a prepared update is waiting on disk. Checks
 * are allowed for a signed running build or in update development mode. A ready update must exist
 * in the sibling "_update" folder and have a file version strictly above the running one. It must
 * also carry the expected publisher signature unless test mode is on. Each failed condition logs
 * and returns false.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using System.Diagnostics;

namespace SelmeZa.Infrastructure.Services;

public class ApplicationUpdateService : IApplicationUpdateService
{
    private readonly ILogger<IApplicationUpdateService> __Logger;
    private readonly IInformationService __InformationService;
    private readonly IDigitalSignatureService __DigitalSignatureService;
    private readonly IDirectoriesService __DirectoriesService;
    private readonly IStartupArguments __StartupArguments;

    public ApplicationUpdateService(
        ILogger<IApplicationUpdateService> logger,
        IInformationService informationService,
        IDigitalSignatureService digitalSignatureService,
       IDirectoriesService directoriesService,
        IStartupArguments startupArguments)
    {
        __Logger = logger;
        __InformationService = informationService;
        __DigitalSignatureService = digitalSignatureService;
        __DirectoriesService = directoriesService;
        __StartupArguments = startupArguments;
    }

    public bool IsUpdateCheckAllowed()
    {
        // Either condition is enough. An unsigned build with the development flag off is never
        // allowed to check.
        return __InformationService.IsSigned() || __StartupArguments.UpdateDevelopmentMode;
    }

    /// <summary>
    /// An update is ready when "&lt;process dir&gt;_update\SelmeZa.exe" exists, passes the
    /// signature check and has a higher file version than the running app. Any failure returns
    /// false.
    /// </summary>
    public bool HasReadyUpdates()
    {
        try
        {
            var currentProcessDirectory = __DirectoriesService.GetCurrentProcessDirectory();

            if (currentProcessDirectory.IsEmpty())
            {
                __Logger.LogInformation("currentProcessDirectory is empty");
                return false;
            }

            // Example: "C:\App" gives "C:\App_update\SelmeZa.exe", a sibling folder rather than
            // a subfolder.
            var updatedFilePath = Path.Combine($"{currentProcessDirectory}_update", "SelmeZa.exe");
            if (File.Exists(updatedFilePath) is false)
            {
                __Logger.LogDebug("Prepared updates are absent: => {UpdatedFilePath}", updatedFilePath);
                return false;
            }
            // Test mode turns off the publisher check entirely, but the version comparison below
            // still applies.
            if (__StartupArguments.IsTestMode is false)
            {
                if (__DigitalSignatureService.IsExecutableSigned(updatedFilePath, "Torvirix Technology Inc.") is false)
                {
                    __Logger.LogInformation("File is not signed.");
                    return false;
                }
            }
            else
            {
                __Logger.LogInformation("Updated file signature check is disabled.");
            }

            var versionInfo = FileVersionInfo.GetVersionInfo(updatedFilePath);
            // A missing or non-numeric FileVersion fails TryParse, and the candidate is rejected.
            if (Version.TryParse(versionInfo.FileVersion, out var candidateVersion) is false)
            {
                __Logger.LogInformation($"Can't get candidate version => {candidateVersion}");
                return false;
            }

            var currentVersion = __InformationService.GetApplicationVersion();
            if (currentVersion != null)
            {
                return candidateVersion > currentVersion;
            }
            // Without a known running version, no update is considered ready.
            return false;
        }
        catch (Exception e)
        {
            // Any exception, for example from reading version info, is logged at information level
            // and reported as no update.
            __Logger.LogInformation($"Check update. Error => {e}");
            return false;
        }
    }
}
