using System;
using System.Threading;

namespace SelmeZa.Common.Interfaces.DataSource;

public interface IReadable : IWithSize, IDisposable
{
    /// <summary>
    /// Reads a byte block from source
    /// </summary>
    /// <param name="dstBuffer">Destination buffer</param>
    /// <param name="byteOffset">A byte index in source where reading starts</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>A  number of bytes read</returns>
    int Read(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default);
}
