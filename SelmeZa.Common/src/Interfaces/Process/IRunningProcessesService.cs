/*
 * Registry of running processes keyed by Guid: register and unregister, look up by id or by source
 * and target NameId, and halt all gracefully. Events report updates to the set and each ended
 * process.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelmeZa.Common.Entities;

namespace SelmeZa.Common.Interfaces.Process;

public interface IRunningProcessesService
{
    ulong TotalProgress { get; }
    bool HasRunningProcesses { get; }
    bool IsHalting { get; }
    IEnumerable<IProcess> GetRunningProcesses();
    void Register(IProcess process);
    void Unregister(Guid processId);
    /// <summary>
    /// Id lookups accept a null Guid.
    /// </summary>
    IProcess GetProcessById(Guid? processId);
    bool TryGetProcess(Guid? processId, out IProcess process);
    bool ContainsProcessById(Guid? processId);
    Task HaltTasksGracefully();
    event EventHandler<IEnumerable<IProcess>> ProcessesUpdated;
    event EventHandler<IProcess> ProcessEnded;
    IProcess GetProcess(NameId sourceNameId = null, NameId targetNameId = null);
}
