/*
 * A nested adapter inside VerifyPassStep, so code that takes an IReadable can consume a strict
 * source. Its size is read live from the wrapped source. Dispose does nothing, so the wrapped
 * source is left open.
 */
using System.Threading;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Domain.Entities;

namespace SelmeZa.BL.Erase.Steps;

internal sealed partial class VerifyPassStep : IEraseStep
{
    // Exposes an IStrictReadable as an IReadable: every read goes through ReadStrict.
    private sealed partial class StrictReadable : IReadable
    {
        private readonly IStrictReadable __Source;

        public StrictReadable(IStrictReadable source)
        {
            __Source = source;
        }

        public long SizeInBytes => __Source.SizeInBytes;

        public int Read(System.Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
        {
            // ReadStrict's return value is passed through unchanged.
            return __Source.ReadStrict(dstBuffer, byteOffset, token);
        }

        public void Dispose()
        {
        }
    }
}
