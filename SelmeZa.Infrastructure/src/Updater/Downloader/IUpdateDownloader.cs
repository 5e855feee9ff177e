namespace SelmeZa.Infrastructure.Updater.Downloader;

/// <summary>
/// Downloads an update package and checks it against the expected SHA-1.
/// </summary>
public interface IUpdateDownloader
{
    Task<(bool result, string downloadPath)> DownloadUpdate(string url, byte[] sha1Hash);
}
