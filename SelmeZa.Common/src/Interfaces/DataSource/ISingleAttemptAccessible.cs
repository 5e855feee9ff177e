using System;
using System.Threading;

namespace SelmeZa.Common.Interfaces.DataSource;

public interface ISingleAttemptAccessible: IReadable, IWritable
{
    /// <summary>
    /// Tries to read a byte block exactly once, without any internal retries, seek fallbacks or
    /// error recovery (unlike <see cref="IReadable.Read"/>).
    /// </summary>
    /// <param name="dstBuffer">Destination buffer</param>
    /// <param name="byteOffset">A byte index in source where reading starts</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>A  number of bytes read</returns>
    int ReadOnce(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default);

    /// <summary>
    /// Performs exactly one write attempt, without any fallback path on failure.
    /// </summary>
    /// <param name="srcBuffer">Source buffer with data</param>
    /// <param name="byteOffset">A byte index in target where writing starts</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>A number of bytes written</returns>
    int WriteOnce(ReadOnlySpan<byte> srcBuffer, long byteOffset, CancellationToken token = default);
}
