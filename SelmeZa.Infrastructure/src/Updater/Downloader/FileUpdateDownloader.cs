/*
 * Downloads an update file into the download directory and accepts it only when its SHA-1 hash
 * matches the expected bytes. DownloadUpdate first reuses a file already stored under the same
 * name if its hash matches, and deletes it otherwise. It then fetches the URL through IWebService,
 * writes the whole response and checks the hash again. Success gives (true, path). An empty URL, a
 * hash mismatch or any exception gives (false, null), and exceptions are logged rather than
 * thrown.
 */
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;

namespace SelmeZa.Infrastructure.Updater.Downloader;

class FileUpdateDownloader : IUpdateDownloader
{

    private readonly IDirectoriesService __DirectoriesService;
    private readonly IWebService __WebService;
    private readonly ILogger<FileUpdateDownloader> __Logger;

    public FileUpdateDownloader(ILogger<FileUpdateDownloader> logger, IDirectoriesService directoriesService, IWebService webService)
    {
        __DirectoriesService = directoriesService;
        __WebService = webService;
        __Logger = logger;
    }

    /// <summary>
    /// Rethrows after logging, so DownloadUpdate's catch turns a failed download into (false,
    /// null).
    /// </summary>
    private async Task DownloadFileAsync(
        string domain,
        string getUrl,
        string downloadPath)
    {
        try
        {
            var response = await __WebService.GetResponseBytes(domain, getUrl, true);
            await File.WriteAllBytesAsync(downloadPath, response);
        }
        catch (Exception ex)
        {
            __Logger.LogError(ex, "Error while downloading file");
            throw;
        }
    }

    public async Task<(bool result, string downloadPath)> DownloadUpdate(
            string url,
            byte[] sha1Hash)
    {
        try
        {
            if (url.IsEmpty())
            {
                return (false, null);
            }
            
            var uri = new Uri(url);
            var fileName = Path.GetFileName(uri.LocalPath);

            var downloadPath = Path.Combine(__DirectoriesService.GetDownloadPath(), fileName);
            // A file left from an earlier run is reused only when its hash matches; otherwise it
            // is deleted and fetched again.
            if (File.Exists(downloadPath))
            {
                if (await CheckHash(downloadPath, sha1Hash))
                {
                    __Logger.LogInformation("Hash is correct.");
                    return (true, downloadPath);
                }

                File.Delete(downloadPath);
            }

            var link = new Uri(url);
            var hostname = link.GetLeftPart(UriPartial.Authority);
            var path = link.PathAndQuery;
            await DownloadFileAsync(hostname, path, downloadPath);

            //Check Hash
            var checkHash = await CheckHash(downloadPath, sha1Hash);
            return checkHash ? (true, downloadPath) : (false, null);
        }
        catch (Exception e)
        {
            __Logger.LogError(e, "Error while downloading update");
        }

        return (false, null);
    }

    /// <summary>
    /// Any exception, such as a missing file or a null expected hash, is logged and yields false.
    /// </summary>
    private async Task<bool> CheckHash(string filePath, byte[] sha1Hash)
    {
        try
        {
            using (SHA1 sha1 = SHA1.Create())
            await using (var stream = File.OpenRead(filePath))
            {
                var hash = await sha1.ComputeHashAsync(stream);
                return hash.SequenceEqual(sha1Hash);
            }
        }
        catch (Exception e)
        {
            __Logger.LogError(e, "Error while checking hash");
            return false;
        }
    }
}
