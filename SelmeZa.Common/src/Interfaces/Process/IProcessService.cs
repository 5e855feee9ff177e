/*
 * Starts a process or returns its running task, and stops a set of processes and waits for all.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces.Process;

public interface IProcessService
{
    Task<ProcessResult> GetRunningOrStart(IProcess process);
    Task StopAndWaitAll(IEnumerable<IProcess> processes);
}
