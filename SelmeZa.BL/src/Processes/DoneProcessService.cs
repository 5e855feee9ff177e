/*
 * Lists finished processes by reading recent entries from the repository on a thread-pool task. It
 * keeps those that ended at least a day ago or are no longer tracked as running.
 * GetAllFinishedProcesses runs the same query with no practical count limit.
 */
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Models;

namespace SelmeZa.BL.Processes;

public class DoneProcessService : IDoneProcessService
{
    private readonly IProcessesRepository     __ProcessesRepository;
    private readonly IRunningProcessesService __RunningProcessesService;

    public DoneProcessService(IProcessesRepository     processesRepository,
                              IRunningProcessesService runningProcessesService)
    {
        __ProcessesRepository     = processesRepository;
        __RunningProcessesService = runningProcessesService;
    }

    public Task<List<ProcessModel>?> GetAllFinishedProcesses(CancellationTokenSource? cancellationTokenSource = null)
    {
        return GetFinishedProcesses(int.MaxValue, cancellationTokenSource);
    }

    public async Task<List<ProcessModel>?> GetFinishedProcesses(int                     count,
                                                                CancellationTokenSource? cancellationTokenSource)
    {
        // The time is taken once, so every entry is compared against the same instant, and DateEnd
        // is treated as Unix seconds.
        var now   = DateTimeOffset.Now.ToUnixTimeSeconds();
        var token = cancellationTokenSource?.Token ?? CancellationToken.None;
        // An entry that ended two hours ago is dropped while the running service still knows its
        // id, but at 25 hours it is kept regardless. The token can only stop the task before it
        // starts.
        return await Task.Run(() => __ProcessesRepository.GetLastProcesses(0, count, true, false)
                                      .Where(it => TimeSpan.FromSeconds(now - it.DateEnd).TotalDays >= 1 ||
                                                   !__RunningProcessesService.ContainsProcessById(it.Id))
                                      .ToList(), token);
    }
}
