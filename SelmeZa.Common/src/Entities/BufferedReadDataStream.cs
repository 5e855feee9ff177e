/*
 * Streams a byte range from an IReadable in chunks of about 2 MiB, reading the next chunk on a
 * pool thread while the caller's action processes the current one. UseStream drives the loop, and
 * ReadAsync rents each buffer from the shared ArrayPool. Every buffer goes back to the pool after
 * the action runs, when its read fails, or in FinishNextRead for a prefetch still pending when the
 * loop ends. A linked cancellation source stops that prefetch on exit.
 */
using System.Buffers;
using System.Diagnostics;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Process;

namespace SelmeZa.Common.Entities;

public class BufferedReadDataStream(IReadable dataSource)
{
    private readonly IReadable __DataSource = dataSource;
    private readonly ArrayPool<byte> __BufferPool = ArrayPool<byte>.Shared;
    
    /// <summary>
    /// Rents at least count bytes, reads into exactly the first count, and reports the position
    /// reached and bytes per second to the optional statistics sink.
    /// </summary>
    private Task<(byte[] Buffer, int ReadBytes)> 
        ReadAsync(long offset, int count, ISpeedStatistics readSpeedStatistics, CancellationToken token)
    {
        return Task.Run(() =>
        {
            var buffer = __BufferPool.Rent(count);
            var actualRead = 0;
            
            try
            {
                var timestamp = Stopwatch.GetTimestamp();

                actualRead = __DataSource.Read(buffer.AsSpan()[..count], offset, token);
                
                var elapsed = Stopwatch.GetElapsedTime(timestamp);
                
                // The rate counts at least 4096 bytes, so a short or empty read still yields a
                // nonzero speed.
                readSpeedStatistics?.OnStatisticChanged(offset+actualRead, (long)(Math.Max(actualRead, 4096) / elapsed.TotalSeconds));
            }
            catch
            {
                // The caller never receives the buffer on failure, so it is returned here before
                // rethrowing.
                __BufferPool.Return(buffer, true);
                throw;
            }
            return (buffer, actualRead);
        });
    }

    public async Task<bool> UseStream(long startOffset, long count, 
        int alignment, 
        ISpeedStatistics readSpeedStatistics, 
        Action<Memory<byte>> action, 
        CancellationToken token = default)
    {
        if (startOffset > count || startOffset > __DataSource.SizeInBytes)
        {
            throw new IOException("Invalid startOffset or count");
        }
        
        long dataRead = startOffset;
        
        // Since dataRead starts at startOffset, count acts as an end offset. Only the first read
        // adds alignment: with start 0, count 10 MiB and alignment 512 it asks for 2,097,664
        // bytes, and later reads ask for 2,097,152.
        var buffSize = (int) Math.Min(2048 * 1024 + (alignment <= 0 ? 0 : alignment), count - dataRead);
        using var stopReads = CancellationTokenSource.CreateLinkedTokenSource(token);

        var nextRead = ReadAsync(dataRead, buffSize, readSpeedStatistics, stopReads.Token);
        var stopped = false;
        try
        {
            while (dataRead < count && dataRead < __DataSource.SizeInBytes && !token.IsCancellationRequested)
            {
                var (buffer, n) = await nextRead;
                // Cleared so the finally block does not return this buffer a second time.
                nextRead = null;

                if (token.IsCancellationRequested)
                {
                    __BufferPool.Return(buffer, true);
                    break;
                }

                dataRead += n;

                // The next read starts before the action runs, so reading overlaps processing.
                if (count - dataRead > 0)
                {
                    nextRead = ReadAsync(dataRead, (int) Math.Min(2048 * 1024, count - dataRead), readSpeedStatistics, stopReads.Token);
                }

                try
                {
                    action(buffer.AsMemory()[..n]);
                }
                finally
                {
                    // The pooled buffer is reclaimed right after the action, so the action must
                    // not keep the Memory.
                    __BufferPool.Return(buffer, true);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Expected when token is cancelled or source stops early.
            stopped = true;
        }
        finally
        {
            // Cancel and await the in-flight read to prevent the ArrayPool buffer from leaking.
            // FinishNextRead handles both success and faulted/cancelled/abandoned reads.
            stopReads.Cancel();
            await FinishNextRead(nextRead);
        }
        // True only when no cancellation exception was caught and reading reached count or the
        // source size.
        return !stopped && (dataRead == count || dataRead == __DataSource.SizeInBytes);
    }

    private async Task FinishNextRead(Task<(byte[] Buffer, int ReadBytes)> nextRead)
    {
        if (nextRead == null)
        {
            return;
        }
        
        // WhenAny waits for completion without rethrowing a fault or cancellation; only a
        // successful read holds a buffer to return.
        await Task.WhenAny(nextRead);
        if (nextRead.IsCompletedSuccessfully)
        {
            var (buffer, _) = nextRead.Result;
            __BufferPool.Return(buffer, true);
        }
    }
}
