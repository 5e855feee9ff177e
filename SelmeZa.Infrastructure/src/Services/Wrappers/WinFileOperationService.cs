/*
 * Implements IFileOperation over System.IO for files and directories. OpenRawFile opens a file
 * and, unless IFileInfoService identifies it as zstd or zip, wraps it in a 4096-byte sector stream
 * before handing it to a DevFile together with a delete callback. The directory methods first ping
 * the host of a UNC path, so an unreachable share gives false quickly instead of blocking inside
 * the file system. Each directory method turns exceptions into false.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Domain.Entities;
using SelmeZa.Infrastructure.Services.Devices;
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using DevFile = SelmeZa.Infrastructure.Services.Devices.File;

namespace SelmeZa.Infrastructure.Services.Wrappers;

public class WinFileOperationService(IFileInfoService fileInfoService) : IFileOperation
{
    /// <summary>
    /// Uncompressed files are wrapped with this fixed sector size, which, unlike the device sector
    /// size, is not queried.
    /// </summary>
    private const int FILE_SECTOR_SIZE = 4096;

    private readonly IFileInfoService __FileInfoService = fileInfoService;

    public bool IsFileExists(string filePath) => System.IO.File.Exists(filePath);

    public void DeleteFile(string filePath) => System.IO.File.Delete(filePath);

    public IFile OpenRawFile(string filePath, OpenMode mode)
    {
        bool compress = __FileInfoService.IsZstd(filePath) || __FileInfoService.IsZip(filePath);

        // OpenOrCreate creates a missing file. The buffer is 2 MiB, and the options taken from
        // mode depend on whether the file is compressed.
        Stream stream = new FileStream(filePath,
            FileMode.OpenOrCreate,
            mode.GetFileAccess(),
            mode.GetFileShare(),
            bufferSize: 2097152,
            mode.GetFileOptions(compress));

        // Compressed files stay a plain FileStream. ReadOnly opens get FixedSizeSectoredStream,
        // and every other mode gets SectoredStream.
        if (!compress)
        {
            if (mode == OpenMode.ReadOnly)
            {
                stream = new FixedSizeSectoredStream(stream, FILE_SECTOR_SIZE);
            }
            else
            {
                stream = new SectoredStream(stream, FILE_SECTOR_SIZE);
            }
        }

        // The callback lets the DevFile delete its file by path.
        return new DevFile(stream, new FileId(filePath), () => System.IO.File.Delete(filePath));
    }

    public Task<bool> IsDirectoryExistsAsync(string directoryPath, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(directoryPath))
        {
            return Task.FromResult(false);
        }

        // The token only decides whether the task starts. Once the task runs, neither the ping nor
        // Directory.Exists is cancelled.
        return Task.Run(async () =>
        {
            try
            {
                if (!await IsPathAccessible(directoryPath))
                {
                    return false;
                }

                return Directory.Exists(directoryPath);
            }
            catch (Exception)
            {
                return false;
            }
        }, cancellationToken);
    }

    public bool IsDirectoryExistsFast(string directoryPath)
    {
        try
        {
            // A frozen remote share can block Directory.Exists for minutes — bound the wait.
            using CancellationTokenSource cts = new(millisecondsDelay: 500);
            // The token only stops the task from starting. Once running, the wait below is
            // bounded by the same delay, and a timeout is reported as false.
            Task<bool> task = IsDirectoryExistsAsync(directoryPath, cts.Token);
            // Wait returns false after 500 ms and short-circuits, which leaves the task running. A
            // task cancelled before it started makes Wait throw AggregateException, which the
            // general catch turns into false.
            return task.Wait(millisecondsTimeout: 500) && task.GetAwaiter().GetResult();
        }
        catch (OperationCanceledException)
        {
            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public Task<bool> CreateDirectoriesInPath(string path, CancellationToken token = default)
    {
        if (string.IsNullOrEmpty(path))
        {
            return Task.FromResult(false);
        }

        return Task.Run(async () =>
        {
            try
            {
                if (!await IsPathAccessible(path))
                {
                    return false;
                }

                // Creates every missing level, and succeeds without any change when the directory
                // already exists.
                _ = Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }, token);
    }

    public bool CreateDirectoryIfNotExists(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        try
        {
            // For UNC paths this blocks the caller on the ping, for up to about its 200 ms
            // timeout.
            if (!IsPathAccessible(path).GetAwaiter().GetResult())
            {
                return false;
            }

            // An existing directory returns true without a create call.
            return Directory.Exists(path) || Directory.CreateDirectory(path).Exists;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public string GetFullPath(string path) => Path.GetFullPath(path);

    /// <summary>
    /// A relative path fails Uri.TryCreate, and a local absolute path such as C:\data parses as a
    /// non-UNC file URI, so both count as accessible. Only a UNC path such as \\server\share is
    /// checked, by pinging server.
    /// </summary>
    private async Task<bool> IsPathAccessible(string path)
    {
        if (!Uri.TryCreate(path, UriKind.Absolute, out Uri? uri))
        {
            return true;
        }

        if (!uri.IsUnc)
        {
            return true;
        }

        return await IsRemoteHostAlive(uri.Host);
    }

    private async Task<bool> IsRemoteHostAlive(string hostNameOrAddress)
    {
        using Ping pingSender = new();
        try
        {
            // Any status other than Success, including TimedOut after 200 ms, gives false.
            // PingException also gives false, while other exceptions reach the caller's catch.
            PingReply reply = await pingSender.SendPingAsync(hostNameOrAddress, timeout: 200).ConfigureAwait(false);

            return reply.Status == IPStatus.Success;
        }
        catch (PingException)
        {
            return false;
        }
    }
}
