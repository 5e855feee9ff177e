using SelmeZa.BL.Process;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Entities.Imaging;

namespace SelmeZa.BL.Erase.Steps;

/// <summary>
/// Overwrites one region of the target with a fixed byte or a pseudo-random stream. A staged timeline
/// keeps a stable <see cref="SizeInBytes"/>, so a resumed write simply continues from the recorded byte
/// -- the bytes already written are left on the device untouched.
/// </summary>
internal sealed class WritePassStep(ErasePass pass, long sizeInBytes, IDevice target, RangeSettings range, AlignmentService alignment, TimeSpan finishDelay) : IEraseStep
{
private readonly ErasePass __Pass = pass;
private readonly IDevice __Target = target;
private readonly RangeSettings __Range = range;
private readonly AlignmentService __Alignment = alignment;
private readonly TimeSpan __FinishDelay = finishDelay;
public long SizeInBytes { get; } = sizeInBytes;
public bool IsWritePass => true;
public async Task<ProcessStatus> Execute(EraseStepContext context, CancellationToken token)
{
// A pass with no pattern of its own gets one random byte, picked anew on every execution, so a
// resumed random pass may write a different byte than before the stop.
string pattern = __Pass.Pattern ?? RandomPassPattern.PickByte();
long toBeWritten = SizeInBytes;
int sectorSize = __Target.SectorSize;
using IReadable source = new EraseSource(toBeWritten, pattern, sectorSize);
// ProcessedBytes starts at the resume offset, so the source's remaining length and the write
// position both pick up where the last run stopped.
ProcessIOParameters ioParameters = new()
{
ProcessStartFrom = __Range.ByteOffset,
ProcessedBytes = context.ResumeOffset,
Alignment = __Alignment.CalculateAlignment(__Target, __Range.ByteOffset + context.ResumeOffset),
};
// Every write goes through a writable bounded to the configured range, so a buffer running past
// the end of the region cannot reach bytes beyond it.
return await Processing.Process(
	                       ioParameters,
	                       context.Statistics,
	                       source,
	                       (Memory<byte> buffer, long offset) => Processing
		                       .WriteWithStatistics(context.Statistics.WriteSpeedStatistics, new BoundedWritable(__Target, __Range.ByteOffset, __Range.BytesCount), token).Invoke(buffer, offset),
	                       token,
	                       __FinishDelay
                       )
                       .ConfigureAwait(false);
	}
}
