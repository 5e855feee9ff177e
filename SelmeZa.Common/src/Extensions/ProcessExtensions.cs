/*
 * Decides whether a running process should show indeterminate progress for its main task.
 */
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Extensions;

public static class ProcessExtensions
{
    public static bool IsMainTaskIndeterminate(this IProcess process)
    {
        if (process.Status != ProcessStatus.Running || process.Statistics.IsProgressKnown)
            return false;
        // A before- or after-main-task preprocessing step means the main task is not the one
        // running; having no preprocessing counts as being in the main task.
        var isInMainTask = process.Preprocessing?.PreprocessingType.IsBeforeOrAfterMainTask() ?? false;
        return !isInMainTask;
    }
}
