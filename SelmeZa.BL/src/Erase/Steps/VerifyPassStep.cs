/*
 * Checks an overwrite by reading the target range back through Processing.Process and testing each
 * buffer with an ErasePatternVerifier. A pattern mismatch or a non-fatal read error becomes an
 * EraseVerificationFailedException, while fatal IO errors propagate unchanged. On resume, reading
 * continues at ResumeOffset, with alignment computed at that absolute position.
 */
using SelmeZa.BL.Process;
using SelmeZa.Common;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Imaging;

namespace SelmeZa.BL.Erase.Steps;

/// <summary>
/// Reads the device back across the target range and compares it with the repeating erase pattern; the
/// first mismatching byte aborts the process with its absolute offset.
/// </summary>
internal sealed partial class VerifyPassStep(
	string pattern,
	long sizeInBytes,
	IDevice target,
	RangeSettings range,
	AlignmentService alignment,
	TimeSpan finishDelay) : IEraseStep
{
	/// <summary>
	/// A nonzero size makes the runner count this step as a pass.
	/// </summary>
	public long SizeInBytes { get; } = sizeInBytes;

	public bool IsWritePass => false;

	public async Task<ProcessStatus> Execute(EraseStepContext context, CancellationToken token)
	{
		using var verifier = new ErasePatternVerifier(SizeInBytes, pattern, target.SectorSize);
		// ProcessedBytes starts at the resume offset, so a resumed verify skips bytes already
		// checked.
		var parameters = new ProcessIOParameters
		{
			ProcessStartFrom = range.ByteOffset,
			ProcessedBytes = context.ResumeOffset,
			Alignment = alignment.CalculateAlignment(target, range.ByteOffset + context.ResumeOffset)
		};

		try
		{
			return await Processing.Process(parameters, context.Statistics,
				new BoundedReadable(StrictSourceOf(target), range.ByteOffset, range.BytesCount),
				(buffer, offset) => Compare(verifier, buffer.Span, offset), token, finishDelay);
		}
		catch (IOErrorException ex) when (!ex.IsFatal)
		{
			// The reported range is inclusive: an error at offset 1000 with 512 bytes reads as
			// 1000 to 1511.
			throw new EraseVerificationFailedException(
				Str.Get("Erase_VerificationReadFailed", ex.ByteOffset, ex.ByteOffset + ex.ByteCount - 1), ex);
		}
	}

	/// <summary>
	/// The offset is relative to the range start, so a mismatch at index 10 of a buffer at offset
	/// 8192 in a range starting at 4096 reports 12298. Returning the full length marks the buffer
	/// as processed.
	/// </summary>
	private int Compare(ErasePatternVerifier verifier, ReadOnlySpan<byte> buffer, long offset)
	{
		var mismatch = verifier.FindMismatch(buffer);
		if (mismatch is ErasePatternMismatch found)
			throw new EraseVerificationFailedException(
				Str.Get("Erase_VerificationFailed", range.ByteOffset + offset + found.Index,
					found.Expected.ToString("X2"), found.Actual.ToString("X2")));

		return buffer.Length;
	}

	/// <summary>Reads through the device's strict source when it offers one.</summary>
	private static IReadable StrictSourceOf(IDevice device)
	{
		// Devices without a strict source are read directly.
		if (device is not IStrictReadable strict)
			return device;

		return new StrictReadable(strict);
	}
}
