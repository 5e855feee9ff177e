/*
 * Runs an overwrite erase through EraseStepFactory and EraseStepRunner against a 64 KiB in-memory
 * device. The plan is one A5 write pass followed by a verify pass. Two lists record the pass
 * numbers that completed and whether each finished pass was a write pass. One device loses a
 * single byte on write, which makes the verify pass fail.
 */
using Microsoft.Extensions.Logging.Abstractions;
using SelmeZa.BL.Erase;
using SelmeZa.BL.Erase.Steps;
using SelmeZa.BL.Process;
using SelmeZa.BL.Process.Statistics;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;
using Xunit;

namespace SelmeZa.Tests.BL;

public class EraseStepRunnerTests
{
    private const int SIZE = 64 * 1024;

    /// <summary>An in-memory drive; writes to the stuck offset are lost.</summary>
    private sealed class MemoryDevice(long stuckOffset = -1) : IDevice
    {
        public readonly byte[] Data = new byte[SIZE];
        public DeviceId NameId { get; } = new("Memory", "M1", SIZE);
        public long SizeInBytes => SIZE;
        public bool IsReadOnly => false;
        public int SectorSize => 512;
        public string Model => "Memory";
        public string Serial => "M1";

        public int Read(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
        {
            // Reads are clipped at the end of the device, so a buffer running past SIZE returns
            // fewer bytes.
            var count = (int)Math.Min(dstBuffer.Length, SIZE - byteOffset);
            Data.AsSpan((int)byteOffset, count).CopyTo(dstBuffer);
            return count;
        }

        public int Write(ReadOnlySpan<byte> srcBuffer, long byteOffset, CancellationToken token = default)
        {
            var count = (int)Math.Min(srcBuffer.Length, SIZE - byteOffset);
            srcBuffer[..count].CopyTo(Data.AsSpan((int)byteOffset));
            // The real bytes are written first and then the stuck byte is zeroed, so the drive
            // appears to take the write but reads back 0 at that offset.
            if (stuckOffset >= byteOffset && stuckOffset < byteOffset + count)
                Data[stuckOffset] = 0;
            return count;
        }

        public bool IsDeviceAttached() => true;
        public void Unlock() { }
        public bool Lock() => true;
        public void Dispose() { }
    }

    private static Task<ProcessStatus> Erase(MemoryDevice device, List<int> completed, List<bool> passes)
    {
        var settings = new EraseSettings
        {
            SourceTargetSettings = new SourceTargetSettings { SourceId = device.NameId, TargetId = device.NameId },
            RangeSettings = new RangeSettings { ByteOffset = 0, BytesCount = SIZE },
            Mode = EraseMode.Overwrite,
            Passes = [ErasePass.Hex("A5"), ErasePass.Verify()],
        };
        // Services the overwrite steps do not touch are passed as null, and the pass-finish delay
        // is set to zero so the tests do not wait between passes.
        var factory = new EraseStepFactory(null, new AlignmentService(), null, null, null, null, null, null,
            EraseStepTimings.Default with { PassFinishDelay = TimeSpan.Zero }, NullLogger<EraseProcess>.Instance);
        var statistics = new ProcessStatistics();
        // Statistics must be started over the whole device before the runner reports progress into
        // them.
        statistics.Start(0, 0, SIZE);

        // completed gets 1-based pass numbers, and the second callback records IsWritePass for
        // each step as it finishes.
        return new EraseStepRunner(statistics).Run(factory.Build(settings, device), EraseResumePoint.Start,
            completed.Add, step => passes.Add(step.IsWritePass), CancellationToken.None);
    }

    [Fact]
    public async Task Overwrite_WritesThenVerifiesThenSucceeds()
    {
        var device = new MemoryDevice();
        List<int> completed = [];
        List<bool> passes = [];

        var result = await Erase(device, completed, passes);

        Assert.Equal(ProcessStatus.Success, result);
        Assert.Equal([1, 2], completed);
        Assert.Equal([true, false], passes);
        // After a successful run every one of the 65536 bytes holds the A5 pattern.
        Assert.True(device.Data.All(it => it == 0xA5));
    }

    [Fact]
    public async Task Overwrite_StopsOnVerifyMismatch()
    {
        // Offset 40000 lies inside the 65536-byte range, so the write pass zeroes that byte and
        // the verify pass reads back a mismatch.
        var device = new MemoryDevice(stuckOffset: 40000);
        List<int> completed = [];
        List<bool> passes = [];

        await Assert.ThrowsAsync<EraseVerificationFailedException>(() => Erase(device, completed, passes));

        // Only the write pass is recorded; the failed verify adds nothing to either list, because
        // the runner throws instead of returning a status.
        Assert.Equal([1], completed);
        Assert.Equal([true], passes);
    }
}
