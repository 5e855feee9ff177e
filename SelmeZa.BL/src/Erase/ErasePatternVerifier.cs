/*
 * Checks a read-back buffer against the repeating block that an EraseSource builds from the size,
 * pattern and sector size. FindMismatch walks the buffer in block-sized chunks and reports the
 * first differing byte. Dispose releases that source.
 */
using System.Buffers;

namespace SelmeZa.BL.Erase;

public sealed partial class ErasePatternVerifier : IDisposable
{
	private readonly EraseSource __Expected;

	public ErasePatternVerifier(long sizeInBytes, string pattern, int sectorSize)
	{
		__Expected = new(sizeInBytes, pattern, sectorSize);
	}

	public ErasePatternMismatch? FindMismatch(ReadOnlySpan<byte> actual)
	{
		ReadOnlySpan<byte> expected = __Expected.Block.Span;

		for (int base0 = 0; base0 < actual.Length; base0 += expected.Length)
		{
			ReadOnlySpan<byte> actualStep =
				actual.Slice(base0, Math.Min(base0 + expected.Length, actual.Length) - base0);

			// Each chunk is compared with the start of the block. For a 512-byte block and 1200
			// actual bytes, the chunks are 0–511, 512–1023 and 1024–1199, and the last one is
			// checked against the block's first 176 bytes. The index returned is base0 plus the
			// offset.
			int offset = actualStep.CommonPrefixLength(expected[..actualStep.Length]);
			if (offset < actualStep.Length)
				return new(base0 + offset, expected[offset], actualStep[offset]);
		}

		return null;
	}

	public void Dispose() => __Expected.Dispose();
}
