/*
 * Runs each process at most once at a time, keyed by its Id, and lets callers stop and await the
 * ones still running.
 */
using System.Collections.Concurrent;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;

namespace SelmeZa.BL.Processes;

public class ProcessService : IProcessService
{
    private readonly ConcurrentDictionary<Guid, Task<ProcessResult>> __Tasks = new();
    private readonly object __StartLock = new();

    public Task<ProcessResult> GetRunningOrStart(IProcess process)
    {
        // The lock makes lookup and start one step, so two callers with the same Id get the same
        // task.
        lock (__StartLock)
        {
            if (__Tasks.TryGetValue(process.Id, out Task<ProcessResult> existing))
                return existing;

            Task<ProcessResult> mainTask = Task.Run(process.Run);
            __Tasks[process.Id] = mainTask;

            // Removes the entry only if it still holds this task; once it is gone, StopAndWait
            // treats the process as finished.
            mainTask.ContinueWith(_ => __Tasks.TryRemove(new KeyValuePair<Guid, Task<ProcessResult>>(process.Id, mainTask)), TaskContinuationOptions.ExecuteSynchronously);
            return mainTask;
        }
    }

    public Task StopAndWaitAll(IEnumerable<IProcess> processes)
    {
        return Task.WhenAll(processes.Select(StopAndWait));
    }

    private Task StopAndWait(IProcess process)
    {
        if (__Tasks.TryGetValue(process.Id, out Task<ProcessResult> task))
        {
            process.Stop();
            return task;
        }

        return Task.CompletedTask;
    }
}
