/*
 * Treats a starting process as running, and turns a stopped or interrupted process into an aborted
 * one when its settings forbid resuming.
 */
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Extensions;

public static class ProcessStatusExtensions
{
    public static bool IsRunning(this ProcessStatus status)
    {
        return status == ProcessStatus.Starting || status == ProcessStatus.Running;
    }

    public static ProcessStatus WhenStopped(this ProcessStatus status, IProcessSettings? settings)
    {
        // With null settings, a stopped status stays Stopped.
        return status == ProcessStatus.Stopped && settings != null && !settings.CanResume() ? ProcessStatus.Aborted : status;
    }

    public static ProcessStatus WhenInterrupted(this ProcessStatus savedStatus, IProcessSettings? settings)
    {
        // A process saved as Running was cut off, so it becomes Stopped, or Aborted if it cannot
        // resume; any other saved status is kept.
        return savedStatus == ProcessStatus.Running ? WhenStopped(ProcessStatus.Stopped, settings) : savedStatus;
    }
}
