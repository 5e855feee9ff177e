/*
 * Runs the clone, backup, restore and erase jobs end to end through ProcessFactory on emulated
 * drives, then checks each result's status and compares drive contents byte for byte or against
 * hashes computed in the test. Each test builds its settings from a fresh ProcessSettingsBuilder
 * and hands them, with a client that answers Yes, to the factory. xUnit constructs the class anew
 * for each test, so every test gets its own host with emulators enabled, and that host is disposed
 * afterwards. The resume test relies on the factory finding the first run's session when it is
 * asked for the same clone again.
 */
using System.Security.Cryptography;
using SelmeZa.BL;
using SelmeZa.BL.Backup;
using SelmeZa.BL.Clone;
using SelmeZa.BL.Erase;
using SelmeZa.BL.Restore;
using SelmeZa.BL.Settings;
using SelmeZa.Common;
using SelmeZa.Common.Emulators;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Entities.Imaging;
using SelmeZa.Domain.Entities.UserInteraction;
using SelmeZa.Domain.Enums;
using SelmeZa.Tests.Infrastructure;
using Xunit;

namespace SelmeZa.Tests.Processes;

/// <summary>
/// Every job through ProcessFactory and the program's registrations, on the emulated drives:
/// e1 "SMART Healthy HDD" holds repeatable random data, e2 "SMART Failing HDD" an LBA pattern
/// and drops writes, e8 "CT500MX500SSD1" is a memory drive that keeps them.
/// </summary>
public class ProcessJobTests : IDisposable
{
    private readonly InfrastructureHost __Host = new(null, "/EnableEmulators");
    private readonly IDeviceService __Devices;

    public ProcessJobTests()
    {
        // Emulators are registered before the device service is fetched and before any test
        // resolves a short id such as e1 through it.
        __Host.Get<IEmulatorService>().RegisterEmulators();
        __Devices = __Host.Get<IDeviceService>();
    }

    public void Dispose() => __Host.Dispose();

    private DeviceId Drive(string shortId) => __Devices.GetDeviceIdFromId(shortId);

    /// <summary>
    /// Every builder starts from the same range settings, 0 and 0, so the tests differ only in what
    /// they add afterwards.
    /// </summary>
    private ProcessSettingsBuilder Builder() => __Host.Get<ProcessSettingsBuilder>().WithRangeSettings(0, 0);

    /// <summary>
    /// A new YesClient is made on each call, so the requests it receives are never read; the resume
    /// test builds its own client to inspect them.
    /// </summary>
    private IProcess Process<T>(ProcessType type, T settings) where T : IBaseSettings =>
        __Host.Get<ProcessFactory>().GetProcess(new ProcessFactoryParams<T> { Client = new YesClient(), ProcessType = type, ProcessSettings = settings });

    private async Task<ProcessResult> Run<T>(ProcessType type, T settings) where T : IBaseSettings =>
        await Process(type, settings).Run();

    /// <summary>
    /// The buffer is sized from SizeInBytes and filled from offset 0, so comparisons cover every
    /// byte of the drive, including any a job left untouched.
    /// </summary>
    private byte[] Content(DeviceId drive)
    {
        using var disk = __Devices.GetDisk(drive, OpenMode.ReadOnly);
        var data = new byte[disk.SizeInBytes];
        disk.Read(data, 0);
        return data;
    }

    [Fact]
    public async Task Clone_CopiesTheSourceOntoTheTarget()
    {
        var settings = Builder().WithSourceTarget(Drive("e1"), Drive("e8")).WithHashSettings(DigestType.None)
                                .WithMountTargetSettings(false).BuildCloneSettings();
        Assert.Equal(ProcessStatus.Success, (await Run(ProcessType.Clone, settings)).Status);
        Assert.Equal(Content(Drive("e1")), Content(Drive("e8")));
    }

    [Fact]
    public async Task ACloneStoppedAfterItsLastWrite_EndsAsSuccess()
    {
        var clone = Process(ProcessType.Clone, Builder().WithSourceTarget(Drive("e1"), Drive("e8")).WithHashSettings(DigestType.None)
                                                        .WithMountTargetSettings(false).BuildCloneSettings());
        var size = Content(Drive("e1")).Length;
        var run = clone.Run();
        // The loop polls until the processed count reaches the source size, or until the run has
        // already finished, so the test cannot hang when the clone completes between polls.
        while (clone.Statistics.ProcessedBytes < size && !run.IsCompleted)
            await Task.Delay(10);
        clone.Stop();
        // Stop arrives only after every byte has been counted as processed, so the run is expected
        // to end as Success rather than Stopped.
        Assert.Equal(ProcessStatus.Success, (await run).Status);
    }

    [Theory]
    [InlineData(CompressionMethod.NO_COMPRESSION, "disk.img")]
    [InlineData(CompressionMethod.ZSTD, "disk.zst")]
    public async Task Backup_WritesAnImageOfTheSource_AndRestoreWritesItBack(CompressionMethod method, string name)
    {
        var image = new FileId(__Host.PathOf(name));
        var backup = Builder().WithSourceTarget(Drive("e1"), image).WithHashSettings(DigestType.None)
                              .WithBackupTargetFilesSettings(method, 0).WithFileInfoService(__Host.Get<IFileInfoService>())
                              .BuildBackupSettings();
        Assert.Equal(ProcessStatus.Success, (await Run(ProcessType.Backup, backup)).Status);

        var files = __Host.Get<IFilesService>();
        // A ZSTD image is read through the zstd opener wrapped around the raw file, so the bytes
        // compared are the decompressed ones; an uncompressed image is read as it lies on disk.
        using (var file = method == CompressionMethod.ZSTD
                   ? __Host.Get<IZstdFileOpener>().Open(files.OpenFile(image, OpenMode.ReadOnly))
                   : files.OpenFile(image, OpenMode.ReadOnly))
        {
            var data = new byte[file.SizeInBytes];
            file.Read(data, 0);
            Assert.Equal(Content(Drive("e1")), data);
        }

        // The second argument is true only for the ZSTD case, which ties the restore to the way
        // the image was written.
        var restore = Builder().WithSourceTarget(image, Drive("e8")).WithHashSettings(DigestType.None)
                               .WithMountTargetSettings(false).BuildRestoreSettings(false, method == CompressionMethod.ZSTD);
        Assert.Equal(ProcessStatus.Success, (await Run(ProcessType.Restore, restore)).Status);
        Assert.Equal(Content(Drive("e1")), Content(Drive("e8")));
    }

    [Theory]
    [InlineData(0, "disk.zip")]
    [InlineData(1_000_000, "disk.zip.001")]
    public async Task ZipBackup_RestoredOntoAnotherDrive_GivesTheSameBytes(long splitSize, string restoreFrom)
    {
        var backup = Builder().WithSourceTarget(Drive("e1"), new FileId(__Host.PathOf("disk.zip"))).WithHashSettings(DigestType.None)
                              .WithBackupTargetFilesSettings(CompressionMethod.ZLIB, splitSize).WithFileInfoService(__Host.Get<IFileInfoService>())
                              .BuildBackupSettings();
        Assert.Equal(ProcessStatus.Success, (await Run(ProcessType.Backup, backup)).Status);
        var parts = Directory.GetFiles(__Host.Folder, "disk.zip*");
        // With splitSize 0 the backup must produce a single file; with 1_000_000 it must produce
        // more than one part.
        Assert.Equal(splitSize > 0, parts.Length > 1);
        // Every part must be non-empty and no larger than splitSize; for 0 the upper bound is
        // long.MaxValue, which leaves the size unlimited.
        Assert.All(parts, it => Assert.InRange(new FileInfo(it).Length, 1, splitSize > 0 ? splitSize : long.MaxValue));

        // In the split case the restore is started from disk.zip.001, the first part, not from a
        // file named disk.zip.
        var restore = Builder().WithSourceTarget(new FileId(__Host.PathOf(restoreFrom)), Drive("e8")).WithHashSettings(DigestType.None)
                               .WithMountTargetSettings(false).BuildRestoreSettings();
        Assert.Equal(ProcessStatus.Success, (await Run(ProcessType.Restore, restore)).Status);
        Assert.Equal(Content(Drive("e1")), Content(Drive("e8")));
    }

    [Fact]
    public async Task HashedClone_ReportsTheHashOfTheSourceBytes()
    {
        var settings = Builder().WithSourceTarget(Drive("e1"), Drive("e8")).WithHashSettings(DigestType.SHA256)
                                .WithMountTargetSettings(false).BuildCloneSettings();
        var result = Assert.IsType<ImagingResult>(await Run(ProcessType.Clone, settings));
        // The reported hash is compared without regard to case against the uppercase hex that
        // Convert.ToHexString gives for SHA-256 over the whole source.
        Assert.Equal(Convert.ToHexString(SHA256.HashData(Content(Drive("e1")))), result.HashResult.Hash, ignoreCase: true);
    }

    /// <summary>
    /// Each erase overwrites the target in multi-pass mode, with no file system to create and
    /// without mounting the target afterwards.
    /// </summary>
    private EraseSettings Erase(string target, params ErasePass[] passes) =>
        Builder().WithTarget(Drive(target)).WithMountTargetSettings(false).WithEraseMode(EraseMode.Overwrite)
                 .WithErasePlanMode(ErasePlanMode.MultiPass).BuildEraseSettings(passes, FileSystemType.None);

    [Fact]
    public async Task Erase_OverwritesPassByPassAndVerifies_AndFailsWhenTheDriveKeepsOtherData()
    {
        var result = await Run(ProcessType.Erase, Erase("e8", ErasePass.Hex("AA"), ErasePass.Hex("55"), ErasePass.Verify()));
        Assert.Equal(ProcessStatus.Success, result.Status);
        // The last written pass was 55, so every byte must end as 0x55, not the earlier AA.
        Assert.All(Content(Drive("e8")), it => Assert.Equal(0x55, it));

        // The LBA-pattern drive drops what is written, so the verify pass finds its first sector,
        // LBA 0, still holding zeros.
        var failed = await Run(ProcessType.Erase, Erase("e2", ErasePass.Hex("AA"), ErasePass.Verify()));
        Assert.Equal(ProcessStatus.Failed, failed.Status);
        Assert.Equal(Str.Get("Erase_VerificationFailed", 0L, "AA", "00"), failed.ErrorMessage);
    }

    [Theory]
    [InlineData(true, ProcessStatus.Paused)]
    [InlineData(false, ProcessStatus.Stopped)]
    public async Task PausedOrStoppedClone_ResumesWhereItStopped(bool pause, ProcessStatus ended)
    {
        // The 16L << 20 bytes, 16,777,216 in all, are read in 512-byte sectors at 200 ms per read,
        // so the clone is still running when it is paused or stopped.
        var slow = __Host.Get<IEmulatorService>().AddEmulator("Slow Source", 512, 16L << 20, EmulatorType.RepeatableRandom, readTimeMs: 200);
        // Both runs get identical, freshly built settings with MD5, so the factory can match the
        // second request to the first session.
        CloneSettings Settings() => Builder().WithSourceTarget(slow.NameId, Drive("e8")).WithHashSettings(DigestType.MD5)
                                             .WithMountTargetSettings(false).BuildCloneSettings();

        var first = Process(ProcessType.Clone, Settings());
        var run = first.Run();
        // The test waits for some progress so that there is a stored position to resume from.
        while (first.Statistics.ProcessedBytes == 0 && !run.IsCompleted)
            await Task.Delay(10);
        // The app pauses by marking the pause, then stopping the run.
        if (pause)
            first.Pause();
        // Stop is called in both cases; only the earlier Pause call decides whether the run
        // reports Paused or Stopped.
        first.Stop();
        Assert.Equal(ended, (await run).Status);
        var stoppedAt = first.Statistics.ProcessedBytes;

        var client = new YesClient();
        var second = __Host.Get<ProcessFactory>().GetProcess(new ProcessFactoryParams<CloneSettings> { Client = client, ProcessType = ProcessType.Clone, ProcessSettings = Settings() });
        // Exactly one request, ContinueLastSession, must reach the client, and answering Yes makes
        // the factory hand back the same job, which the equal Id confirms.
        Assert.Equal([UserRequest.ContinueLastSession], client.Requests);
        Assert.Equal(first.Id, second.Id);
        var resumed = second.Run();
        while (second.Statistics.ProcessedBytes == 0 && !resumed.IsCompleted)
            await Task.Delay(10);
        // The resumed count must start at or after the point where the first run stopped, and must
        // not go past the source size.
        Assert.InRange(second.Statistics.ProcessedBytes, stoppedAt, slow.SizeInBytes);
        // The hash goes on from the state the first run stored.
        var result = Assert.IsType<ImagingResult>(await resumed);
        Assert.Equal(ProcessStatus.Success, result.Status);
        Assert.Equal(Content(slow.NameId), Content(Drive("e8")));
        // The MD5 is taken over the whole source, so it matches only if the resumed run carried on
        // with the stored hash state rather than starting a new hash.
        Assert.Equal(Convert.ToHexString(MD5.HashData(Content(slow.NameId))), result.HashResult.Hash, ignoreCase: true);
    }

    /// <summary>
    /// Answers Yes to every request and records the kind of each one; notifications and messages
    /// are ignored, and input prompts get an empty string.
    /// </summary>
    private sealed class YesClient : IClient
    {
        public List<UserRequest> Requests { get; } = [];

        public UserAnswer Request(UserRequestModel request)
        {
            Requests.Add(request.UserRequest);
            return UserAnswer.Yes;
        }

        public void Notify(NotifyRequest request) { }
        public void Message(MessageType type, string message) { }
        public string RequestInput(string prompt, bool secure) => string.Empty;
    }
}
