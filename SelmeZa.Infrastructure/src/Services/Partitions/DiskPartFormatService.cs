/*
 * Formats a whole physical disk by sending diskpart.exe commands through its standard input in
 * three batches. The batches wipe the disk, create a GPT primary partition, then format and assign
 * it. Between batches it reopens the device to read the layout, finding the new basic data
 * partition and waiting for its volume to appear. At the end it compares the volume's reported
 * file system with the one requested. If the partition or the expected file system is missing, it
 * throws with all collected diskpart output. Everything on the disk is erased.
 */
using System.Diagnostics;
using System.Text;
using SelmeZa.Common.Interfaces.Partitions;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Native;
using SelmeZa.Infrastructure.Native.Storage;

namespace SelmeZa.Infrastructure.Services.Partitions;

public class DiskPartFormatService : IFormatService
{
    private static readonly TimeSpan DiskPartShutdownTime = TimeSpan.FromSeconds(15);
    private static readonly TimeSpan VolumeArrivalTimeout = TimeSpan.FromSeconds(15);
    private static readonly TimeSpan VolumeArrivalPollInterval = TimeSpan.FromMilliseconds(250);

    public async Task FormatDrive(string devicePath, FileSystemType fileSystemType, string name)
    {
        // The device is opened only to read its disk number, which every diskpart batch then uses
        // in "select disk".
        var diskNumber = QueryDisk(devicePath, handle =>
        {
            if (!WinStorageDevice.TryGetDeviceNumber(handle, out var number))
                throw new InvalidOperationException($"Can't get the disk number of {devicePath}.");

            return number;
        });
        // Quotes and control characters would end the label argument or the diskpart command line.
        var label = string.IsNullOrWhiteSpace(name)
            ? string.Empty
            : new string(name.Where(c => c != '"' && !char.IsControl(c)).ToArray());
        // Resolved before any diskpart batch runs, so an unsupported file system throws before the
        // disk is modified.
        var fs = GetFileSystemString(fileSystemType);
        var output = new StringBuilder();

        // Clear write-protection and wipe the disk, then give diskpart time to release it.
        output.Append(ExecuteDiskPart(
        [
            $"select disk {diskNumber}",
            "attributes disk clear readonly",
            "online disk",
            "clean"
        ]));

        // This delay always runs in full, so a format spends at least 30 seconds in fixed waits
        // before the last batch.
        await Task.Delay(DiskPartShutdownTime);

        output.Append(ExecuteDiskPart(
        [
            $"select disk {diskNumber}",
            "convert gpt",
            "create partition primary"
        ]));

        // The layout is read again after the second batch. The partition's starting offset is what
        // later ties it to its volume for the wait and the final check.
        var partition = QueryDisk(devicePath, WinDiskLayout.FindBasicDataPartition)
            ?? throw new InvalidOperationException(
                $"diskpart created no partition on disk {diskNumber}:{Environment.NewLine}{output}");

        // Wait for the new partition's volume to appear before formatting it; the result is
        // then checked on the volume found at the partition's byte offset.
        await Task.WhenAll(Task.Delay(DiskPartShutdownTime), WaitForVolume(diskNumber, partition.StartingOffset));

        output.Append(ExecuteDiskPart(
        [
            $"select disk {diskNumber}",
            $"select partition {partition.Number}",
            $"format fs={fs}{(!string.IsNullOrWhiteSpace(label) ? $" label=\"{label}\"" : string.Empty)} quick",
            "assign"
        ]));

        var actual = WinDiskLayout.FindVolume(diskNumber, partition.StartingOffset);

        // diskpart's exit code is never examined, so this comparison is what detects a failed
        // format. The case-insensitive match accepts, for example, EXFAT for exFAT.
        if (actual is null || !string.Equals(WinDiskLayout.GetFileSystem(actual), fs, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException(
                $"diskpart did not format disk {diskNumber} to {fs}:{Environment.NewLine}{output}");
    }

    // Poll the disk layout until a volume at the partition's offset appears or the timeout elapses.
    private static async Task WaitForVolume(int diskNumber, long partitionStart)
    {
        var waiting = Stopwatch.StartNew();

        // Checks before waiting, so a volume that is already present returns at once. On timeout
        // it returns without error, leaving the final file-system check to fail if the volume
        // never appears.
        while (WinDiskLayout.FindVolume(diskNumber, partitionStart) is null && waiting.Elapsed < VolumeArrivalTimeout)
            await Task.Delay(VolumeArrivalPollInterval);
    }

    private string ExecuteDiskPart(string[] commands)
    {
        var startInfo = new ProcessStartInfo("diskpart.exe")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            CreateNoWindow = true
        };

        // Closing standard input after "exit" ends the script. Standard output is read to the end
        // before WaitForExit, so the process cannot stall on a full output pipe.
        using var process = Process.Start(startInfo)!;
        using (var sw = process.StandardInput)
        {
            foreach (var cmd in commands) sw.WriteLine(cmd);

            sw.WriteLine("exit");
        }

        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();

        return output;
    }

    private static string GetFileSystemString(FileSystemType fileSystemType)
    {
        return fileSystemType switch
        {
            FileSystemType.NTFS => "NTFS",
            FileSystemType.exFAT => "exFAT",
            _ => throw new ArgumentOutOfRangeException(nameof(fileSystemType), "Unsupported file system type")
        };
    }

    /// <summary>
    /// Opens the device for one query only and closes the handle in finally, even when the query
    /// throws.
    /// </summary>
    private static T QueryDisk<T>(string path, Func<nint, T> query)
    {
        // Zero access, shared read/write, open existing.
        var handle = WinApi.CreateFile(path, 0u, 3u, IntPtr.Zero, 3u, 0u, IntPtr.Zero);

        if (handle == IntPtr.Zero || handle == Constants.INVALID_HANDLE_VALUE)
            throw new InvalidOperationException($"Disk not found at path {path}. Verify the device is connected.");

        try
        {
            return query(handle);
        }
        finally
        {
            WinApi.SafeCloseHandle(handle);
        }
    }
}
