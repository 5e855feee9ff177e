/*
 * Progress data exists for overwrite modes, for views not opened from the list, or for
 * successfully finished processes.
 */
using SelmeZa.Common.Extensions;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;

namespace SelmeZa.UI.Utils;

public static class EraseProgressRules
{
    public static bool HasProgressData(EraseMode mode, bool isOpenedFromList, ProcessStatus status) =>
        mode.IsOverwrite() || !isOpenedFromList || status == ProcessStatus.Success;
}
