/*
 * Tracks the processes registered in this application and announces changes to them. Registering
 * first takes a named mutex for the process Id and only then adds the process to a dictionary.
 * Unregistering removes it, releases the mutex and raises ProcessesUpdated, then ProcessEnded.
 * Each registration asks to keep the system awake, and removing the last process allows sleep
 * again. Halting marks the service as halting and asks the process service to stop and await every
 * registered process.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;

namespace SelmeZa.BL.Processes;

public class RunningProcessesService : IRunningProcessesService, IDisposable
{
    private readonly ConcurrentDictionary<Guid, IProcess> __RunningProcesses = new();
    private readonly ILogger<RunningProcessesService> __Logger;
    private readonly IProcessService __ProcessService;
    private readonly IMutexService __MutexService;
    private readonly IPreventSleepService __PreventSleepService;
    private volatile bool __IsHalting;

    public event EventHandler<IEnumerable<IProcess>> ProcessesUpdated;
    public event EventHandler<IProcess> ProcessEnded;

    public ulong TotalProgress
    {
        get
        {
            // Only processes reporting known progress count; the mean is truncated and capped at
            // 100, so progress of 40 and 75 gives 57.
            List<IProcess> runningWithKnownProgress = __RunningProcesses.Values
                .Where(p => p.Statistics.IsProgressKnown)
                .ToList();

            if (runningWithKnownProgress.Count == 0)
                return 0;
            
            var progress = (ulong)runningWithKnownProgress.Average(p => p.Statistics.Progress);

            return progress > 100 ? 100 : progress;
        }
    }

    public bool HasRunningProcesses
    {
        get { return !__RunningProcesses.IsEmpty; }
    }

    public bool IsHalting
    {
        get { return __IsHalting; }
    }

    public RunningProcessesService(ILogger<RunningProcessesService> logger, 
        IProcessService processService, IMutexService mutexService, IPreventSleepService preventSleepService)
    {
        __Logger = logger;
        __ProcessService = processService;
        __MutexService = mutexService;
        // The mutex service is started here, before any Register call can lock through it, and it
        // is disposed in Dispose.
        __MutexService.Start();
        __PreventSleepService = preventSleepService;
    }
    
    public IProcess GetProcess(NameId sourceNameId = null, NameId targetNameId = null)
    {
        // A null filter matches any process; with no filters, the first process found is returned,
        // in no defined order.
        return __RunningProcesses.Values.FirstOrDefault(p =>
            (sourceNameId == null || p.Source?.NameId == sourceNameId) &&
            (targetNameId == null || p.Target?.NameId == targetNameId));
    }

    public IProcess GetProcessById(Guid? processId)
    {
        try
        {
            // A missing Id throws from the indexer; that is logged as a warning and null is
            // returned, as for a null Id.
            if (processId != null)
                return __RunningProcesses[processId.Value];
        }
        catch (Exception ex)
        {
            __Logger.LogWarning($"Get process error => {ex}");
        }

        return null;
    }

    public bool TryGetProcess(Guid? processId, out IProcess process)
    {
        process = null;
        return processId != null && __RunningProcesses.TryGetValue(processId.Value, out process);
    }

    public IEnumerable<IProcess> GetRunningProcesses()
    {
        if (!__RunningProcesses.IsEmpty)
            return __RunningProcesses.Values;

        ICollection<IProcess> processes = Array.Empty<IProcess>();
        return processes;
    }

    public void Register(IProcess process)
    {
        Guid processId = process.Id;
        
        try
        {
            bool tryAdd = false;

            // If the mutex cannot be taken, the process is not added and no event is raised.
            if (__MutexService.Lock(GetMutexName(processId)))
            {
                tryAdd = __RunningProcesses.TryAdd(process.Id, process);
            }
            else
            {
                __Logger.LogWarning($"Unable to lock process {processId}");
                return;
            }

            if (tryAdd)
            {
                __Logger.LogInformation($"Process registered in cache. Id => {processId}");
                OnProcessesUpdated(__RunningProcesses.Values);
                __PreventSleepService.PreventSleep();
            }
            else
            {
                __Logger.LogWarning($"Process already registered. Id => {process.Id}.");
            }
        }
        catch (Exception ex)
        {
            __Logger.LogInformation($"Can't register process in cache. Id => {processId}, Error =>{ex}");
        } 
    }

    public void Unregister(Guid processId)
    {
        try
        {
            // Only a process this service holds has its mutex released and events raised, so a
            // second call for the same Id just logs a warning.
            if (__RunningProcesses.TryRemove(processId, out var process))
            {
                __MutexService.Unlock(GetMutexName(processId));
                
                OnProcessesUpdated(__RunningProcesses.Values);
                ProcessEnded?.Invoke(this, process);
                
                // Sleep is allowed again only when the last registered process has gone.
                if (__RunningProcesses.IsEmpty)
                {
                    __PreventSleepService.AllowSleep();
                }
                
                __Logger.LogInformation($"Process removed from cache. Id => {processId}");
            }
            else
            {
                __Logger.LogWarning($"Can't remove process from cache. Id => {processId}");
            }
        }
        catch (Exception ex)
        {
            __Logger.LogWarning($"Can't unregister process with Id => {processId}. Error => {ex}");
        }
    }

    protected virtual void OnProcessesUpdated(IEnumerable<IProcess> e)
    {
        ProcessesUpdated?.Invoke(this, e);
    }

    public async Task HaltTasksGracefully()
    {
        // Set before stopping starts, so IsHalting reads true while the processes wind down;
        // nothing here clears it.
        __IsHalting = true;

        // The process service only stops processes it has a running task for; for the others it
        // completes at once.
        await __ProcessService.StopAndWaitAll(__RunningProcesses.Values);
    }

    public bool ContainsProcessById(Guid? processId)
    {
        // Reads the mutex state rather than the dictionary, so any lock state other than Unlocked
        // counts as present.
        return processId != null && __MutexService.IsLocked(GetMutexName(processId.Value)) != LockState.Unlocked;
    }

    private static string GetMutexName(Guid processId)
    {
        return $"mdrive_process_mutex_{processId}";
    }

    public void Dispose()
    {
        __MutexService.Dispose();
    }
}
