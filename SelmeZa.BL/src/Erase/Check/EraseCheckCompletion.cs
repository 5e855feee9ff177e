using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;

namespace SelmeZa.BL.Erase.Check;

internal static class EraseCheckCompletion
{
    /// <summary>
    /// A run that did not stop or pause and has no check result counts as a skipped check.
    /// </summary>
    public static EraseCheckState Complete(EraseCheckState state, ProcessStatus status)
    {
        // A terminated run keeps a null status; a null state is passed back unchanged.
        if (state != null && status is not (ProcessStatus.Stopped or ProcessStatus.Paused))
        {
            // An existing status is kept; only a missing one becomes NotChecked.
            state.Status ??= EraseCheckStatus.NotChecked;
        }

        return state;
    }
}
