using Microsoft.Extensions.Logging;
using SelmeZa.BL.Erase.Steps;
using SelmeZa.BL.Process;
using SelmeZa.Common;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.BadBlock;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;

namespace SelmeZa.BL.Erase.Check;

/// <summary>
/// Writes the erase signature at the TARGET blocks before a sanitize command
/// and checks that it is not there afterwards.
/// </summary>
public sealed class EraseSignatureCheck
{
    private IDevice __Target;
    private EraseSignatureSectorPlan __Plan;
    private Preprocessing __Preprocessing;
    private ILogger __Logger;

    public EraseSignatureCheck(
        IDevice target,
        EraseSignatureSectorPlan plan,
        Preprocessing preprocessing,
        ILogger logger,
        EraseCheckState? state = null)
    {
        __Target = target;
        __Plan = plan;
        __Preprocessing = preprocessing;
        __Logger = logger;

        State = state ?? new EraseCheckState();
        // The block count always follows the plan, also when an existing state is reused.
        State.BlockCount = plan.Sectors.Count;
    }

    public EraseCheckState State { get; }

    /// <summary>
    /// Only a run that starts from the very beginning writes the signature.
    /// </summary>
    public static bool IsPrepareNeeded(EraseResumePoint resumePoint)
    {
        // A resumed run skips the write, because the sanitize may already have removed signatures
        // it wrote.
        return resumePoint.CompletedSteps == 0 && resumePoint.OffsetInStep == 0;
    }

    /// <summary>
    /// Writes the signature before the sanitize command.
    /// </summary>
    public Task<ProcessStatus> Prepare(CancellationToken token)
    {
        // Write errors are reset only here, so a later Verify still reports the errors from the
        // write.
        State.WriteErrorCount = 0;
        ClearResult();

        return Run(PreprocessingType.WritingSignature, WriteSignature, token);
    }

    /// <summary>
    /// Sanitize was found already running; the check is skipped and says so.
    /// </summary>
    public void SkipSignature()
    {
        ClearResult();
        Finish(EraseCheckStatus.NotChecked, true);
    }

    /// <summary>
    /// A group of failed write sectors still gets verified:
    /// a write error can be reported for a write that did land.
    /// </summary>
    public Task<ProcessStatus> Verify(CancellationToken token)
    {
        ClearResult();

        // An empty plan marks the check NotChecked instead of passing it with nothing read.
        if (!__Plan.IsEmpty) return Run(PreprocessingType.VerifyingSignature, VerifySignature, token);

        Finish(EraseCheckStatus.NotChecked, false);
        return Task.FromResult(ProcessStatus.Success);
    }

    private void ClearResult()
    {
        State.Status = null;
        State.NotErasedCount = 0;
        State.ReadErrorCount = 0;
    }

    private async Task<ProcessStatus> Run(
        PreprocessingType type,
        Func<CancellationToken, ProcessStatus> action,
        CancellationToken token)
    {
        // With an empty plan the preprocessing state is left untouched.
        if (__Plan.IsEmpty) return ProcessStatus.Success;

        __Preprocessing.PreprocessingType = type;

        try
        {
            // The sector loop runs on the thread pool, as its reads and writes block.
            return await Task.Run(() => action(token));
        }
        finally
        {
            // The preprocessing display is reset even when the action throws.
            __Preprocessing.PreprocessingType = PreprocessingType.None;
            __Preprocessing.ProgressText = null;
        }
    }

    private static bool IsDeviceGone(Exception exception)
    {
        return exception is IOErrorException { ErrorType: IOErrorType.DeviceNotConnected };
    }

    private void ReportBlock(int number)
    {
        __Preprocessing.ProgressText = Str.Get("Erase_SignatureStep", number, __Plan.Sectors.Count);
    }

    private string Offset(long sector)
    {
        // Multiplying by the sector size gives the byte offset for the log, e.g. sector 20 at 512
        // bytes gives 10,240.
        return (sector * __Target.SectorSize).ToString("N0");
    }

    /// <summary>
    /// Writes the signature into the group of sectors.
    /// Returns Stopped on cancellation; stops at the first lost device.
    /// </summary>
    private ProcessStatus WriteSignature(CancellationToken token)
    {
        var sectorSize = __Target.SectorSize;
        var sector = new byte[sectorSize];
        EraseSignature.FillSector(sector);

        for (var index = 0; index < __Plan.Sectors.Count; index++)
        {
            if (token.IsCancellationRequested) return ProcessStatus.Stopped;

            var number = __Plan.Sectors[index];
            ReportBlock(index + 1);

            try
            {
                var written = WriteOnce(sector, number * sectorSize, token);
                // A short write counts as a write error, like any other failure below.
                if (written != sectorSize)
                    throw new IOException($"{written} of {sectorSize} bytes were written");
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                return ProcessStatus.Stopped;
            }
            catch (Exception exception) when (IsDeviceGone(exception))
            {
                __Logger.LogWarning(exception, "ERASE CHECK: drive gone while writing the signature. Block => {Number}/{Count}, Offset => {Offset}",
                    index + 1, __Plan.Sectors.Count, Offset(number));
                // A lost device stops the whole write, unlike other errors, which are counted and
                // skipped.
                throw new DeviceNotFoundException(Str.Get("Erase_SignatureWriteDeviceGone"));
            }
            catch (Exception exception)
            {
                __Logger.LogWarning(exception, "ERASE CHECK: signature write failed. Block => {Number}/{Count}, Offset => {Offset}",
                    index + 1, __Plan.Sectors.Count, Offset(number));
                // The loop goes on after a failed write; Verify still reads that sector.
                State.WriteErrorCount++;
            }
        }

        return ProcessStatus.Success;
    }

    /// <summary>
    /// Reads the group of sectors and looks for the signature.
    /// Returns Stopped on cancellation.
    /// </summary>
    private ProcessStatus VerifySignature(CancellationToken token)
    {
        var sectorSize = __Target.SectorSize;
        var sector = new byte[sectorSize];
        Exception? deviceGone = null;
        var looksLost = false;

        for (var index = 0; index < __Plan.Sectors.Count; index++)
        {
            if (token.IsCancellationRequested)
            {
                // A stopped check leaves no partial counts behind.
                ClearResult();
                return ProcessStatus.Stopped;
            }

            var number = __Plan.Sectors[index];
            ReportBlock(index + 1);

            try
            {
                var read = ReadOnce(sector, number * sectorSize, token);
                if (read != sectorSize)
                    throw new IOException($"{read} of {sectorSize} bytes were read");
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                ClearResult();
                return ProcessStatus.Stopped;
            }
            catch (Exception exception) when (IsDeviceGone(exception))
            {
                __Logger.LogWarning(exception, "ERASE CHECK: drive gone while reading. Block => {Number}/{Count}, Offset => {Offset}",
                    index + 1, __Plan.Sectors.Count, Offset(number));
                // Only the first error is kept; it becomes the inner exception of a failed check.
                deviceGone ??= exception;
                State.ReadErrorCount++;
                looksLost = true;
                // After a lost device no further sectors are read.
                break;
            }
            catch (Exception exception)
            {
                __Logger.LogWarning(exception, "ERASE CHECK: block read failed. Block => {Number}/{Count}, Offset => {Offset}",
                    index + 1, __Plan.Sectors.Count, Offset(number));
                deviceGone ??= exception;
                State.ReadErrorCount++;
                // A sector that could not be read is not checked for the signature.
                continue;
            }

            if (EraseSignature.IsPresentAt(sector))
                State.NotErasedCount++;
        }

        // Read errors on a detached drive mean the drive is gone, not that the erase failed, so
        // the check ends as NotChecked.
        if (State.ReadErrorCount > 0 && (looksLost || !__Target.IsDeviceAttached()))
        {
            ClearResult();
            Finish(EraseCheckStatus.NotChecked, false);
            throw new DeviceNotFoundException(Str.Get("Erase_CheckDeviceGone"));
        }

        // Any sector still holding the signature, or any unread sector, fails the check.
        if (State.NotErasedCount > 0 || State.ReadErrorCount > 0)
        {
            Finish(EraseCheckStatus.Failed, false);
            throw new EraseVerificationFailedException(Str.Get("Erase_CheckFailed",
                Str.Get("Stats_EraseCheck"), EraseCheckFormatter.StatusText(State), EraseCheckFormatter.Describe(State, false)), deviceGone);
        }

        return Finish(EraseCheckStatus.Passed, false);
    }

    /// <summary>
    /// Writes with a single attempt where the device supports it.
    /// </summary>
    private int WriteOnce(ReadOnlySpan<byte> buffer, long byteOffset, CancellationToken token)
    {
        return __Target is ISingleAttemptAccessible what
            ? what.WriteOnce(buffer, byteOffset, token)
            : __Target.Write(buffer, byteOffset, token);
    }

    /// <summary>
    /// Reads with a single attempt where the device supports it.
    /// </summary>
    private int ReadOnce(Span<byte> buffer, long byteOffset, CancellationToken token)
    {
        return __Target is ISingleAttemptAccessible what
            ? what.ReadOnce(buffer, byteOffset, token)
            : __Target.Read(buffer, byteOffset, token);
    }

    private ProcessStatus Finish(EraseCheckStatus status, bool isSanitizeFoundRunning)
    {
        State.Status = status;

        // Only non-passed results are logged, as warnings.
        if (status != EraseCheckStatus.Passed)
            __Logger.LogWarning("ERASE CHECK: {Status}. {Details}", status,
                EraseCheckFormatter.Describe(State, isSanitizeFoundRunning));

        return ProcessStatus.Success;
    }
}
