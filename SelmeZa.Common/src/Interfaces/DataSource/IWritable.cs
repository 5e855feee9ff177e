using System;
using System.Threading;

namespace SelmeZa.Common.Interfaces.DataSource;

public interface IWritable : IDisposable, IWithSize
{
    /// <summary>
    /// Writes a byte block to target. Retries after a short pause if it fails to write the whole data.
    /// </summary>
    /// <param name="srcBuffer">Source buffer with data</param>
    /// <param name="byteOffset">A byte index in target where writing starts</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>A number of bytes written</returns>
    int Write(ReadOnlySpan<byte> srcBuffer, long byteOffset, CancellationToken token = default);
}
