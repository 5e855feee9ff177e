/*
 * Bundles the *.log files in the application's log directory into a zip archive and, outside
 * WinPE, opens Explorer on the result. The parameterless ArchiveLogs first deletes every *.zip
 * already in the log directory, then calls the overload. The overload writes the zip to a randomly
 * named draft file beside the target and renames the draft to a free name supplied by the files
 * service. The draft is removed in a finally block whether or not the archive was kept. Most steps
 * log their own errors and report failure as a null path instead of throwing.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using System.IO.Compression;

namespace SelmeZa.Infrastructure.Services;

public class ApplicationLogsService : IApplicationLogsService
{
    private readonly ILogger<ApplicationLogsService> __Logger;
    private readonly IDirectoriesService __DirectoriesService;
    private readonly ISystemProcessService __SystemProcessService;
    private readonly IWinPEService __WinPEService;
    private readonly IFilesService __FilesService;

    public ApplicationLogsService(
        ILogger<ApplicationLogsService> logger,
        IDirectoriesService directoriesService,
        ISystemProcessService systemProcessService,
        IWinPEService winPEService,
        IFilesService filesService)
    {
        __Logger = logger;
        __DirectoriesService = directoriesService;
        __SystemProcessService = systemProcessService;
        __WinPEService = winPEService;
        __FilesService = filesService;
    }

    public void ArchiveLogs()
    {
        var logPath = __DirectoriesService.GetLogDirectoryPath();
        if (IsLogDirectoryPresent(logPath) is false)
        {
            return;
        }

        // Runs before archiving so the new zip, which lands in the same directory, is not deleted.
        // All zips from earlier runs are removed, not only ones with the default name.
        CleanOldArchives(logPath);

        // Null here means that creating or renaming the archive failed. Explorer is skipped in
        // that case and also under WinPE.
        var archivePath = ArchiveLogs(Path.Combine(logPath, "SelmeZa_Logs.zip"));
        if (archivePath is not null && __WinPEService.IsRunningInWinPE() is false)
        {
            RunExplorerWithLogsPath(archivePath);
        }
    }

    /// <summary>
    /// Checks the log directory itself, so a direct call gets the same null result when the
    /// directory is absent.
    /// </summary>
    public string? ArchiveLogs(string archivePath)
    {
        var logPath = __DirectoriesService.GetLogDirectoryPath();
        if (IsLogDirectoryPresent(logPath) is false)
        {
            return null;
        }

        // Example: a target of "...\Logs\SelmeZa_Logs.zip" gives a draft of
        // "...\Logs\SelmeZa_Logs.zip.<32 hex digits>.tmp". The .tmp extension keeps the draft out
        // of both the *.log enumeration and the *.zip cleanup.
        var draftPath = $"{archivePath}.{Guid.NewGuid():N}.tmp";
        try
        {
            return CreateArchive(logPath, draftPath)
                ? MoveToUniqueName(draftPath, archivePath)
                : null;
        }
        finally
        {
            // After a successful move the draft no longer exists, so this only removes what a
            // failed create or move left behind.
            DeleteFile(draftPath);
        }
    }

    private string? MoveToUniqueName(string draftPath, string path)
    {
        // If the files service returns a name in a different folder from the requested one, the
        // archive is not moved there and null is returned.
        var uniquePath = __FilesService.GetUniqueFilename(new FileId(path), false);
        if (string.Equals(Path.GetDirectoryName(uniquePath), Path.GetDirectoryName(path), StringComparison.OrdinalIgnoreCase) is false)
        {
            __Logger.LogWarning("No unique name for logs archive => {ArchivePath}", path);
            return null;
        }

        try
        {
            // Passing false for overwrite makes the move throw if the chosen name has been taken
            // meanwhile; that case ends in the catch and returns null.
            File.Move(draftPath, uniquePath, false);
            __Logger.LogInformation("Logs archived successfully => {ArchivePath}", uniquePath);
            return uniquePath;
        }
        catch (Exception e)
        {
            __Logger.LogWarning(e, "Can't save logs archive => {ArchivePath}", uniquePath);
            return null;
        }
    }

    private void DeleteFile(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception e)
        {
            __Logger.LogWarning(e, "Can't delete file => {Path}", path);
        }
    }

    /// <summary>
    /// Null, empty and nonexistent paths all give false and a warning.
    /// </summary>
    private bool IsLogDirectoryPresent(string? logsPath)
    {
        if (logsPath.HasText() && Directory.Exists(logsPath))
        {
            return true;
        }
        __Logger.LogWarning("Log Directory is absent => {LogDirectory}", logsPath);
        return false;
    }

    private bool CreateArchive(string logsPath, string archivePath)
    {
        try
        {
            // Only top-level *.log files are taken, so the draft and any zips in the same folder
            // are never packed into the archive.
            var logFiles = Directory.EnumerateFiles(logsPath, "*.log");

            using (var archiveStream = new FileStream(archivePath, FileMode.CreateNew, FileAccess.Write))
            {
                // leaveOpen is true, so the file stream survives the zip's disposal. Disposing the
                // zip first writes its central directory, and only after that does Flush(true)
                // push everything to disk.
                using (var archive = new ZipArchive(archiveStream, ZipArchiveMode.Create, true))
                {
                    foreach (var logFile in logFiles)
                    {
                        // Entries are named by file name only, which gives a flat archive.
                        var entryName = Path.GetFileName(logFile);

                        var entry = archive.CreateEntry(entryName);
                        using Stream entryStream = entry.Open();

                        // FileShare.ReadWrite allows reading logs that the running logger still
                        // holds open.
                        using var sourceStream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        sourceStream.CopyTo(entryStream);
                    }
                }
                archiveStream.Flush(true);
            }

            return true;
        }
        catch (Exception e)
        {
            // Any failure, even one partway through, returns false, and the caller then discards
            // the partial draft.
            __Logger.LogWarning(e, "Can't archive logs.");
            return false;
        }
    }

    private void CleanOldArchives(string logDirectory)
    {
        var removed = 0;
        // The enumeration sits outside the per-file try, so an error listing the folder reaches
        // the caller. Errors deleting single files are logged and the loop goes on.
        var zipFiles = Directory.EnumerateFiles(logDirectory, "*.zip");
        foreach (var zipFile in zipFiles)
        {
            try
            {
                var path = Path.GetFullPath(zipFile);
                if (File.Exists(path) is false)
                {
                    continue;
                }

                File.Delete(path);
                __Logger.LogInformation("Removed previous archive => {Path}", path);
                removed++;
            }
            catch (Exception e)
            {
                __Logger.LogWarning(e, "Can't remove old archive.");
            }
        }

        __Logger.LogInformation($"Old archives removed. Count => {removed}");
    }

    private void RunExplorerWithLogsPath(string archivePath)
    {
        try
        {
            var path = __DirectoriesService.GetLogDirectoryPath();
            // The directory is checked again here. Explorer is then given the archive path, not
            // the folder.
            if (path.IsEmpty() || Directory.Exists(path) is false)
            {
                __Logger.LogWarning("Cannot open Explorer: Log directory is absent => {Path}", path);
                return;
            }

            __SystemProcessService.OpenFileInExplorer(archivePath);
            __Logger.LogInformation("Opened Explorer with logs path => {Path}", path);
        }
        catch (Exception e)
        {
            __Logger.LogWarning(e, "Can't open Explorer with logs path.");
        }
    }
}
