/*
 * Turns an EraseCheckState into text for the user. StatusText gives a short label, and Describe
 * gives a longer sentence picked by the status and by which of the write-error, not-erased and
 * read-error counts are non-zero. Both return null while the state or its status is null. Failed
 * states go to Failure or FailureWithWriteErrors, which differ only in adding the write-error
 * count to the message.
 */
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;

namespace SelmeZa.BL.Erase.Check;

public static class EraseCheckFormatter
{
    /// <summary>
    /// The status name; a failure also gets the number of failed blocks out of all blocks.
    /// </summary>
    public static string? StatusText(EraseCheckState state)
    {
        if (state?.Status is not { } status) return null;

        // The failed count adds not-erased blocks and read errors, e.g. 2 not erased and 1 read
        // error out of 10 blocks gives 3 of 10.
        return status == EraseCheckStatus.Failed
            ? Str.Get("EraseCheck_FailedCount",
                status.GetName(), state.NotErasedCount + state.ReadErrorCount, state.BlockCount)
            : status.GetName();
    }

    /// <summary>
    /// What the check found at its TARGET blocks, worded for the user.
    /// Null while the check has no status.
    /// </summary>
    public static string? Describe(EraseCheckState state, bool isSanitizeFoundRunning)
    {
        if (state?.Status is not { } status) return null;

        var count = state.BlockCount;
        // This is checked before the status, so even a Passed state with zero blocks gets the
        // too-small message.
        if (count == 0) return Str.Get("Erase_SignatureAreaTooSmall");

        // Any status other than Passed or Failed, such as NotChecked, gets the sanitize-running or
        // not-run text, chosen by the flag.
        return status switch
        {
            EraseCheckStatus.Passed => state.WriteErrorCount == 0
                ? Str.Get("Erase_CheckSignatureGone", count)
                : Str.Get("Erase_CheckWriteErrorsSignatureGone", state.WriteErrorCount, count),

            EraseCheckStatus.Failed => state.WriteErrorCount == 0
                ? Failure(state, count)
                : FailureWithWriteErrors(state, count),
            
            _ => Str.Get(isSanitizeFoundRunning
                ? "Erase_CheckSanitizeRunning"
                : "Erase_SignatureCheckNotRun")
        };
    }

    /// <summary>
    /// With read errors, the message names not-erased blocks only when there are some; without read
    /// errors it always reports the not-erased count.
    /// </summary>
    private static string Failure(EraseCheckState state, int count)
        => state.ReadErrorCount != 0
            ? (state.NotErasedCount != 0 ? Str.Get("Erase_CheckSignatureLeftAndReadErrors", count, state.NotErasedCount,
                state.ReadErrorCount) : Str.Get("Erase_CheckReadErrors", count, state.ReadErrorCount))
            : Str.Get("Erase_CheckSignatureLeft", count, state.NotErasedCount);

    /// <summary>
    /// Makes the same three-way choice as Failure, with WriteErrorCount as the first argument of
    /// each message.
    /// </summary>
    private static string FailureWithWriteErrors(EraseCheckState state, int count)
        => state.ReadErrorCount != 0
            ? (state.NotErasedCount != 0 ? Str.Get("Erase_CheckWriteErrorsSignatureLeftAndReadErrors",
                state.WriteErrorCount, count, state.NotErasedCount,
                state.ReadErrorCount) : Str.Get("Erase_CheckWriteErrorsReadErrors", state.WriteErrorCount, count,
                state.ReadErrorCount))
            : Str.Get("Erase_CheckWriteErrorsSignatureLeft", state.WriteErrorCount, count, state.NotErasedCount);
}
