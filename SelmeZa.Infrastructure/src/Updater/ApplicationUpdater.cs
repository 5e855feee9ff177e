/*
 * Checks published update rules against the running version. It downloads and unpacks the newest
 * eligible release, then hands over to an external updater executable and shuts the application
 * down. Init subscribes to the fetcher. The fetcher's callback filters enabled rules, tries
 * candidates from the highest version down, and extracts the first download that passes hash
 * validation into a sibling "_update" folder, then raises NewVersionAvailable. A lock-protected
 * flag stops a second check from starting while one runs, and the paths that set it clear it again
 * when the check ends. RunUpdater reads the updater and setup files from that folder, so it
 * depends on an earlier successful unpack.
 */
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Enums;
using Microsoft.Extensions.Logging;
using SelmeZa.Infrastructure.Updater.Downloader;
using SelmeZa.Infrastructure.Updater.Fetcher;
using System.Diagnostics;
using System.IO.Compression;

namespace SelmeZa.Infrastructure.Updater
{
    public class ApplicationUpdater : IDisposable, IApplicationUpdater
    {
        #region Fields

        /// <summary>
        /// Guards __InProgressNow, which the fetcher callback writes and IsInProgress callers read.
        /// </summary>
        private readonly Lock __Lock = new();
        /// <summary>
        /// True from the moment a check with at least one rule claims it until ProcessNewVersions
        /// finishes or the check throws. While it is true, later fetch callbacks return without
        /// doing anything.
        /// </summary>
        private bool __InProgressNow;

        private readonly ILogger __Logger;
        private readonly IUpdateFetcher __Fetcher;
        private readonly IUpdateDownloader __Downloader;
        private readonly IDirectoriesService __DirectoriesService;
        private readonly IInformationService __InformationService;
        private readonly IApplicationShutdownService __ApplicationShutdownService;
        private readonly IApplicationUpdateService __ApplicationUpdateService;

        #endregion

        public ApplicationUpdater(
            ILogger<ApplicationUpdater> logger,
            IUpdateFetcher fetcher,
            IUpdateDownloader updateDownloader,
            IDirectoriesService directoriesService,
            IInformationService informationService,
            IApplicationShutdownService applicationShutdownService,
            IApplicationUpdateService applicationUpdateService)
        {
            __Logger = logger;
            __Fetcher = fetcher;
            __Downloader = updateDownloader;
            __DirectoriesService = directoriesService;
            __InformationService = informationService;
            __ApplicationShutdownService = applicationShutdownService;
            __ApplicationUpdateService = applicationUpdateService;
        }

        #region Events

        /// <summary>
        /// The argument is the path of the downloaded archive that passed hash validation and was
        /// unpacked.
        /// </summary>
        public event EventHandler<string> NewVersionAvailable;
        /// <summary>
        /// Raised only for manual checks, when no rules arrive or none of them apply to the current
        /// version.
        /// </summary>
        public event EventHandler NoUpdatesAvailable;
        /// <summary>
        /// Raised only for manual checks. The code here reports NetworkError whether downloading,
        /// hashing, unpacking or the filtering itself failed.
        /// </summary>
        public event EventHandler<ApplicationUpdateFailureType> UpdateError;

        #endregion

        #region Methods

        /// <summary>
        /// When the update service disallows checks, the fetcher is never subscribed or
        /// initialized, so none of this class's events will fire.
        /// </summary>
        public void Init()
        {
            if (!__ApplicationUpdateService.IsUpdateCheckAllowed())
            {
                __Logger.LogInformation("Updater is not initialized. Update check is not allowed.");
                return;
            }

            InitializeFetcher();
        }

        private void InitializeFetcher()
        {
            // Unsubscribing first stops repeated Init calls from attaching the handler twice,
            // which would run each check twice.
            __Fetcher.UpdateVersionDataFetched -= HandleUpdateVersionDataFetched;
            __Fetcher.UpdateVersionDataFetched += HandleUpdateVersionDataFetched;
            __Fetcher.Init();
        }

        /// <summary>
        /// This is async void because it is an event handler. The catch keeps exceptions from
        /// escaping to the synchronization context, where no caller could observe them.
        /// </summary>
        private async void HandleUpdateVersionDataFetched(bool isManualUpdate, UpdateRule[] rules)
        {
            try
            {
                await UpdateVersionFetch(rules, isManualUpdate);
            }
            catch (Exception exception)
            {
                __Logger.LogError(exception, "Error while handling update version data fetched");
            }
        }

        private async Task UpdateVersionFetch(UpdateRule[] rules, bool isManualUpdate)
        {
            // A null or empty rule set ends the check before the lock is taken. It clears the flag
            // and, for a manual check, reports that nothing is available.
            if (rules == null || rules.Length == 0)
            {
                __Logger.LogInformation("No rules for update");
                SetInProgressState(false);

                if (isManualUpdate) OnNoUpdatesAvailable();

                return;
            }

            // The check and the set happen under one lock, so two concurrent callbacks cannot both
            // start. The losing callback returns silently, even for a manual check, and raises no
            // event.
            using (__Lock.EnterScope())
            {
                if (__InProgressNow)
                {
                    return;
                }

                SetInProgressState(true);
            }

            try
            {
                __Logger.LogInformation("Checking for updates...");

                var currentAppVersion = VersionHandler.Version;

                __Logger.LogInformation($"Current version => {currentAppVersion}");

                // Keeps enabled rules whose app version is newer than the running one and whose
                // minimum is met, highest first. Example: running 1.4.0, rules 1.5.0 (min 1.0.0),
                // 1.6.0 (min 1.5.0) and 1.3.0 (min 1.0.0) leave only 1.5.0. Here 1.6.0 needs at
                // least 1.5.0, and 1.3.0 is not newer.
                var newVersions = rules
                    .Where(it => it.IsEnabled)
                    .Select(it => it.App)
                    .Where(it => it.MinimumRequiredVersionToUpdate <= currentAppVersion && it.Version > currentAppVersion)
                    .OrderByDescending(x => x.Version)
                    .ToList();

                if (!newVersions.Any())
                {
                    SetInProgressState(false);

                    if (isManualUpdate) OnNoUpdatesAvailable();

                    return;
                }

                // When no candidate could be downloaded and unpacked, only a manual check logs and
                // reports it. An automatic check ends quietly.
                var isNewUpdateProcessed = await ProcessNewVersions(newVersions);
                if (!isNewUpdateProcessed && isManualUpdate)
                {
                    __Logger.LogWarning("No updates were successfully downloaded and unpacked");
                    OnUpdateError(ApplicationUpdateFailureType.NetworkError);
                }
            }
            catch (Exception exception)
            {
                // Clears the flag for exceptions raised before ProcessNewVersions reaches its own
                // reset, such as ones thrown by the filtering above.
                __Logger.LogError(exception, "Error while updating application");
                SetInProgressState(false);

                if (isManualUpdate) OnUpdateError(ApplicationUpdateFailureType.NetworkError);
            }
        }

        private void SetInProgressState(bool isInProgress)
        {
            using (__Lock.EnterScope())
            {
                __InProgressNow = isInProgress;
            }
        }

        /// <summary>
        /// Tries candidates in the given order, highest version first, and stops at the first that
        /// downloads, validates and unpacks. A failing candidate, including one that throws, just
        /// moves the loop on to the next. Returns whether one succeeded, and clears the in-progress
        /// flag after the loop in both cases.
        /// </summary>
        private async Task<bool> ProcessNewVersions(List<UpdateAppData> newVersions)
        {
            var anyUpdateProcessed = false;

            foreach (var newVersion in newVersions)
            {
                try
                {
                    __Logger.LogInformation($"New version found => {newVersion.Version}");

                    // Appends the current UTC second, a value from 0 to 59, as a query parameter.
                    // Requests made in different seconds therefore use different URLs.
                    var url = $"{newVersion.DownloadUrl}?nocache={DateTimeOffset.UtcNow.Second}";
                    // The checksum text is decoded from hex into bytes for the downloader. A
                    // non-hex or odd-length string throws FormatException, which the catch below
                    // turns into a skipped candidate.
                    var (validationHashResult, downloadedFilePath) = await __Downloader
                        .DownloadUpdate(
                            url,
                            Convert.FromHexString(newVersion.Checksum));

                    if (!validationHashResult)
                    {
                        __Logger.LogInformation($"Updates for version => {newVersion.Version} not valid. Try another one.");
                        continue;
                    }

                    if (downloadedFilePath == null)
                    {
                        __Logger.LogInformation("Downloaded file path is empty.");
                        continue;
                    }

                    // For a new update, unpacking deletes any earlier update folder first, so only
                    // this archive's contents end up there.
                    var isUnpackNotSuccess = !TryUnpackNewVersion(downloadedFilePath, isNewUpdates: true);
                    if (isUnpackNotSuccess)
                        continue;

                    __Logger.LogInformation($"New version ({newVersion.Version}) is available");
                    // Raised before the flag is cleared, so a subscriber that calls IsInProgress
                    // synchronously still sees true. An exception thrown by a subscriber is caught
                    // below, and the loop then tries the next, lower version.
                    NewVersionAvailable?.Invoke(this, downloadedFilePath);
                    anyUpdateProcessed = true;
                    break;
                }
                catch (Exception exception)
                {
                    __Logger.LogWarning($"Can't process new version ({newVersion.Version}). Error => {exception}");
                }
            }

            SetInProgressState(false);
            return anyUpdateProcessed;
        }

        /// <summary>
        /// Requires the archive to exist. With isNewUpdates false, the existing update folder is
        /// reused, and unpacking is refused when its top level already holds a file. The caller
        /// here passes true, which wipes and recreates the folder.
        /// </summary>
        private bool TryUnpackNewVersion(string archivePath, bool isNewUpdates)
        {
            if (!File.Exists(archivePath))
                return false;

            var updateDirectoryPath = PrepareUnpackDirectory(isNewUpdates);
            if (updateDirectoryPath == null)
            {
                __Logger.LogInformation("Can't get destination path for unpacking");
                return false;
            }

            if (!isNewUpdates && Directory.EnumerateFiles(updateDirectoryPath).Any())
                return false;

            return UncompressUpdate(archivePath, updateDirectoryPath);
        }

        private string PrepareUnpackDirectory(bool isNewUpdates)
        {
            try
            {
                var updateDirectoryPath = GetUnpackDirectoryPath();
                if (updateDirectoryPath.IsEmpty())
                {
                    __Logger.LogInformation("Can't build update directory path");
                    return null;
                }

                // New updates get a freshly emptied folder; otherwise an existing folder is kept
                // as it is. Exceptions from deleting or creating it are logged and turned into
                // null.
                return isNewUpdates
                    ? CreateOrReplaceDirectory(updateDirectoryPath)
                    : EnsureDirectoryExists(updateDirectoryPath);
            }
            catch (Exception exception)
            {
                __Logger.LogInformation($"Can't update application. Error => {exception}");
                return null;
            }
        }

        /// <summary>
        /// Deletes recursively, so everything left from an earlier unpack is removed. Returns the
        /// absolute path of the new folder.
        /// </summary>
        private string CreateOrReplaceDirectory(string directoryPath)
        {
            if (Directory.Exists(directoryPath))
            {
                __Logger.LogInformation("New Update. Folder already exists");
                Directory.Delete(directoryPath, true);
            }

            return Directory.CreateDirectory(directoryPath).FullName;
        }

        private string EnsureDirectoryExists(string directoryPath)
        {
            if (Directory.Exists(directoryPath))
                return directoryPath;

            return Directory.CreateDirectory(directoryPath).FullName;
        }

        /// <summary>
        /// Builds the folder next to the install directory by adding a suffix to its path. For
        /// example, C:\Apps\SelmeZa becomes C:\Apps\SelmeZa_update. Returns null when the process
        /// directory is empty or its parent does not exist, since the new folder is created inside
        /// that parent.
        /// </summary>
        private string GetUnpackDirectoryPath()
        {
            var currentProcessDirectory = __DirectoriesService.GetCurrentProcessDirectory();
            if (currentProcessDirectory.IsEmpty())
            {
                __Logger.LogInformation("Can't get install directory path");
                return null;
            }

            var directoryInfo = Directory.GetParent(currentProcessDirectory);
            if (directoryInfo == null || !Directory.Exists(directoryInfo.FullName))
            {
                __Logger.LogInformation("Can't get parent directory");
                return null;
            }

            var resultDirectory = __DirectoriesService.GetCurrentProcessDirectory() + "_update";

            __Logger.LogDebug("Update Directory => " + resultDirectory);

            return resultDirectory;
        }

        protected virtual void OnNoUpdatesAvailable()
        {
            NoUpdatesAvailable?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnUpdateError(ApplicationUpdateFailureType e)
        {
            UpdateError?.Invoke(this, e);
        }

        /// <summary>
        /// Read under the same lock that guards the writes.
        /// </summary>
        public bool IsInProgress()
        {
            using (__Lock.EnterScope())
            {
                return __InProgressNow;
            }
        }

        /// <summary>
        /// Copies the helper executables out of the update folder, starts the updater elevated, and
        /// shuts this application down. If the updater file is still missing after the copy, it
        /// returns without shutting down. Once a start is attempted, shutdown follows whether the
        /// start succeeded or threw.
        /// </summary>
        public async Task RunUpdater()
        {
            // Must run first, because the updater is launched from the download folder, and this
            // copy is what puts mdupdater.exe there.
            CopyExecutables();
            var path = Path.Combine(__DirectoriesService.GetDownloadPath(), "mdupdater.exe");

            if (path.IsEmpty() || !File.Exists(path))
            {
                __Logger.LogInformation("Can't run updater. The file is absent");
                return;
            }

            // The arguments are space-separated: the quoted process directory, SelmeZa, mdcli,
            // SelmeZaSetup, the literal true, and the portable flag, which bool formatting writes
            // as True or False. For C:\Apps\SelmeZa that gives "C:\Apps\SelmeZa" SelmeZa mdcli
            // SelmeZaSetup true False. UseShellExecute is required for the runas verb, which
            // requests elevation.
            var processInfo = new ProcessStartInfo(path,
                $"\"{__DirectoriesService.GetCurrentProcessDirectory()}\"" +
                    $" {Path.GetFileNameWithoutExtension("SelmeZa.exe")}" +
                    $" {Path.GetFileNameWithoutExtension("mdcli.exe")}" +
                    $" {"SelmeZaSetup"}" +
                    $" " +
                    $"true" +
                    $" {__InformationService.IsPortableVersion()}")
            {
                UseShellExecute = true,
                Verb = "runas"
            };

            try
            {
                __Logger.LogInformation("Starting updater process...");
                __Logger.LogInformation("Updater args => " + processInfo.Arguments);
                Process.Start(processInfo);
                __Logger.LogInformation("Updater process started...");
            }
            catch (Exception exception)
            {
                __Logger.LogError(exception, "Error while running updater process");
            }
            finally
            {
                // This is in finally, so the process exits with code 0 even when starting the
                // updater threw.
                __Logger.LogInformation("Self termination");
                await __ApplicationShutdownService.ShutdownAsync(
                    exitCode: 0);
            }
        }

        /// <summary>
        /// Copies mdupdater.exe, plus the first file whose full path contains SelmeZaSetup
        /// (case-sensitive), from the update folder into the download folder. Both copies overwrite
        /// existing files.
        /// </summary>
        private void CopyExecutables()
        {
            var resultPath = GetUnpackDirectoryPath();
            var downloadPath = __DirectoriesService.GetDownloadPath();

            CopyFile(resultPath, downloadPath, "mdupdater.exe");
            var setupPath = Directory.EnumerateFiles(resultPath).FirstOrDefault(x => x.Contains("SelmeZaSetup"));
            if (setupPath.HasText())
            {
                CopyFile(resultPath, downloadPath, Path.GetFileName(setupPath));
            }
        }

        /// <summary>
        /// Does not let exceptions out: a missing source file and I/O errors are only logged, so
        /// the caller cannot tell whether the copy happened.
        /// </summary>
        private void CopyFile(string sourcePath, string destinationPath, string fileName)
        {
            try
            {
                var localPath = Path.Combine(sourcePath, fileName);
                var destinationFilePath = Path.Combine(destinationPath, fileName);

                if (localPath.IsEmpty() || destinationFilePath.IsEmpty())
                {
                    __Logger.LogInformation("Can't copy updater. Directories names are empty");
                    return;
                }

                if (!File.Exists(localPath))
                {
                    __Logger.LogInformation("Exe file isn't exists =>" + localPath);
                    return;
                }

                File.Copy(localPath, destinationFilePath, true);
                __Logger.LogInformation("Updater copied successfully");
            }
            catch (Exception exception)
            {
                __Logger.LogInformation($"Can't copy executable {fileName}. Error => {exception}");
            }
        }

        /// <summary>
        /// Extracts every non-empty entry, creating subfolders as needed and overwriting existing
        /// files. Returns false on any error, and leaves in place the files already extracted.
        /// </summary>
        private bool UncompressUpdate(string filePath, string destination)
        {
            try
            {
                using var archive = ZipFile.OpenRead(filePath);
                // The root gets exactly one trailing separator, so the prefix test below cannot
                // accept a sibling such as C:\Apps\SelmeZa_update2 for the root
                // C:\Apps\SelmeZa_update.
                var destinationRoot = Path.TrimEndingDirectorySeparator(Path.GetFullPath(destination)) + Path.DirectorySeparatorChar;
                foreach (var entry in archive.Entries)
                {
                    // Directory entries have length 0 and are skipped here. Empty files are
                    // skipped too, so they never appear in the output.
                    if (entry.Length <= 0)
                        continue;

                    // Resolving the combined path collapses ".." segments. An entry like ..\x.dll
                    // resolves outside the root, fails the prefix check, and aborts the whole
                    // extraction.
                    var destinationPath = Path.GetFullPath(Path.Combine(destinationRoot, entry.FullName));
                    if (!destinationPath.StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException($"Archive entry is outside of the destination directory: {entry.FullName}");
                    }
                    var directory = Path.GetDirectoryName(destinationPath);
                    if (directory.HasText() && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    entry.ExtractToFile(destinationPath, true);
                }

                return true;
            }
            catch (Exception exception)
            {
                __Logger.LogError(exception, "Error while fetching update");
                return false;
            }
        }

        /// <summary>
        /// Removes leftover zip archives from the download folder. A file that cannot be deleted is
        /// skipped silently, and only a failure of the enumeration itself is logged.
        /// </summary>
        public void Cleanup()
        {
            var downloadFolder = __DirectoriesService.GetDownloadPath();
            if (!Directory.Exists(downloadFolder))
                return;

            try
            {
                foreach (var zipFile in Directory.EnumerateFiles(downloadFolder, "*.zip"))
                {
                    try { File.Delete(zipFile); }
                    catch { }
                }
            }
            catch (Exception exception)
            {
                __Logger.LogError($"Can't cleanup download directory. Error => {exception}");
            }
        }

        public async Task Stop()
        {
            await __Fetcher.StopAsync();
        }

        /// <summary>
        /// Detaches the handler first, so later fetch callbacks no longer reach this instance. It
        /// then waits at most one second for the fetcher to stop. A timeout just ends the wait,
        /// while a fault in StopAsync surfaces as an exception from Wait and is logged.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (__Fetcher != null)
                    __Fetcher.UpdateVersionDataFetched -= HandleUpdateVersionDataFetched;
                Stop().Wait(TimeSpan.FromSeconds(1));
            }
            catch (Exception exception)
            {
                __Logger.LogError(exception, "Error during ApplicationUpdater disposal");
            }
        }

        #endregion
    }
}
