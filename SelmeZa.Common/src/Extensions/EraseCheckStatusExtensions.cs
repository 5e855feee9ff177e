/*
 * Maps an erase check status to its localized label through Str.Get.
 */
using SelmeZa.Domain.Enums;

namespace SelmeZa.Common.Extensions;

public static class EraseCheckStatusExtensions
{
    public static string GetName(this EraseCheckStatus status)
    {
        // Any status other than Passed or Failed, including values outside the enum, is labelled
        // as not checked.
        return status switch
        {
            EraseCheckStatus.Passed => Str.Get("EraseCheck_Passed"),
            EraseCheckStatus.Failed => Str.Get("EraseCheck_Failed"),
            _ => Str.Get("EraseCheck_NotChecked")
        };
    }
}
