using System;
using System.Threading;

namespace SelmeZa.Common.Interfaces.DataSource;

/// <summary>
/// Adds a retrying read on top of IReadable for callers that need whole blocks.
/// </summary>
public interface IStrictReadable : IReadable
{
    /// <summary>
    /// Reads a byte block from source. Retries several times if it fails to read the whole block.
    /// </summary>
    /// <param name="dstBuffer">Destination buffer</param>
    /// <param name="byteOffset">A byte index in source where reading starts</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>A  number of bytes read</returns>
    int ReadStrict(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default);
}
