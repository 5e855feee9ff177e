/*
 * Runs one buffered pass over a readable source. Process starts the statistics and resumes from
 * the bytes already processed, passing each buffer to a caller-supplied operation together with
 * the running offset. After each buffer it advances that offset and the progress, then waits a
 * short finish delay. WriteWithStatistics builds such an operation that writes to a target and
 * reports a speed sample for every write.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Imaging;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace SelmeZa.BL.Process;

internal static class Processing
{
    private const int FINISH_DELAY_MS = 1000;

    public static async Task<ProcessStatus> Process(
        ProcessIOParameters iOParameters,
        Common.Interfaces.Process.IProcessStatistics statistics,
        IReadable source,
        Func<Memory<byte>, long, int> streamOperation,
        CancellationToken token,
        TimeSpan? finishDelay = null
    )
    {
        var bytesCount = source.SizeInBytes;

        statistics.Start(
            iOParameters.ProcessedBytes,
            iOParameters.ProcessStartFrom,
            bytesCount
        );

        var dataStream = new BufferedReadDataStream(source);

        var written = iOParameters.ProcessedBytes;

        var result = await dataStream.UseStream(
            written,
            bytesCount,
            iOParameters.Alignment,
            statistics.ReadSpeedStatistics,
            buffer =>
            {
                // The operation receives the current offset, and the count it returns moves that
                // offset forward for the next buffer.
                var writtenBytesCount = streamOperation(buffer, written);

                // A negative count is treated as a native failure and raised with the last Win32
                // error code.
                if (writtenBytesCount < 0)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                written += writtenBytesCount;

                statistics.UpdateProgress(written, bytesCount);
            },
            token
        );

        // The delay ends early on cancellation without throwing.
        await WaitFinishDelay(finishDelay ?? DefaultFinishDelay, token);

        // Stopped is reported only when cancellation was requested and the stream returned false;
        // otherwise the status is Success.
        return token.IsCancellationRequested && !result ? ProcessStatus.Stopped : ProcessStatus.Success;
    }

    private static async Task WaitFinishDelay(TimeSpan delay, CancellationToken token)
    {
        try
        {
            await Task.Delay(delay, token);
        }
        catch (OperationCanceledException)
        {
        }
    }

    public static TimeSpan DefaultFinishDelay { get; } = TimeSpan.FromMilliseconds(FINISH_DELAY_MS);

    public static Func<Memory<byte>, long, int> WriteWithStatistics(
        Common.Interfaces.Process.ISpeedStatistics? writeStatistics,
        IWritable target,
        CancellationToken token
    )
    {
        return (buffer, offset) =>
        {
            var startTimestamp = Stopwatch.GetTimestamp();
            var readBytesCount = target.Write(buffer.Span, offset, token);
            var timeElapsed = Stopwatch.GetElapsedTime(startTimestamp);
            // Speed is computed from at least 4096 bytes, so a very short write still yields a
            // non-trivial sample, for example 100 bytes in 0.001 s count as 4096/0.001 = 4,096,000
            // bytes per second.
            var effectiveReadBytesCount = Math.Max(readBytesCount, 4096);

            writeStatistics?.OnStatisticChanged(
                offset + readBytesCount,
                (long)(effectiveReadBytesCount / timeElapsed.TotalSeconds)
            );

            return readBytesCount;
        };
    }
}
