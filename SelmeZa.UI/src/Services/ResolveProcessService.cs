/*
 * Resolves an IProcess three ways: a new one built by the process factory from given parameters, a
 * running one looked up by id, or a finished one rebuilt from its database record and wrapped in
 * FinishedProcess. Every path logs and returns null when the id is missing or nothing is found, so
 * callers must check for null.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.BL.Process;
using SelmeZa.BL.Settings;
using SelmeZa.BL;
using SelmeZa.Common;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Process;
using System;

namespace SelmeZa.UI.Services;

public class ResolveProcessService : IResolveProcessService
{
    private readonly ILogger<ResolveProcessService> __Logger;
    private readonly IRunningProcessesService __RunningProcessesService;
    private readonly ProcessFactory __ProcessFactory;
    private readonly DBProcessContext __DBProcessContext;
    private readonly IHashManager __HashManager;

    public ResolveProcessService(ILogger<ResolveProcessService> logger, IRunningProcessesService runningProcessesService, ProcessFactory processFactory, DBProcessContext context, IHashManager hashManager)
    {
        __Logger = logger;
        __RunningProcessesService = runningProcessesService;
        __ProcessFactory = processFactory;
        __DBProcessContext = context;
        __HashManager = hashManager;
    }

    public IProcess ResolveNewProcess<T>(ProcessFactoryParams<T> processParams)
        where T : IBaseSettings
    {
        // Any non-null process from the factory counts as success; otherwise the caller gets null
        // after the warning has been logged.
        if (TryResolveFromShortId(processParams, out var process))
            return process;

        return null;
    }

    /// <summary>
    /// Searches only the running-processes service; the database is not consulted here, so finished
    /// processes need ResolveFromDB.
    /// </summary>
    public IProcess ResolveInProgress(Guid? processId)
    {
        if (!processId.HasValue)
        {
            __Logger.LogInformation("Can't resolve process from running processes. Passed empty process id.");
            return null;
        }

        // if process was passed, we can resolve it from running processes
        var runningProcess = __RunningProcessesService.GetProcessById(processId);
        if (runningProcess is not null)
            return runningProcess;

        __Logger.LogWarning($"Can't get running process with Id => {processId.Value}");
        return null;
    }

    public IProcess ResolveFromDB<T>(Guid? processId)
        where T : class, IBaseSettings
    {
        // If processId is null, we can't resolve it from the database
        if (!processId.HasValue)
        {
            __Logger.LogInformation("Can't resolve process from finished processes. Passed empty process id.");
            return null;
        }

        var processInDB = __DBProcessContext.FindProcessByGuid(processId.Value);
        if (processInDB is null)
        {
            __Logger.LogWarning($"Can't get process from DB with Id => {processId.Value}");
            return null;
        }

        // We can't resolve with proper type, so we are using generic type
        var processService = __ProcessFactory.GetProcessService(processInDB.Type) as BaseProcess<T>;
        // The as cast yields null when the factory's service for the stored type isn't a
        // BaseProcess<T>, and that null is still handed to FinishedProcess, so T must match the
        // stored process type.
        return new FinishedProcess<T>(processInDB, __HashManager, processService);
    }

    private bool TryResolveFromShortId<T>(ProcessFactoryParams<T> processParameters, out IProcess process)
        where T : IBaseSettings
    {
        // The factory's result goes out through the parameter even when it is null, so a failed
        // lookup leaves the caller holding null.
        process = __ProcessFactory.GetProcess(processParameters);
        if (process is null)
        {
            __Logger.LogWarning("Can't create process from short id.");
            return false;
        }

        __Logger.LogInformation("Resolved process from short id.");
        return true;
    }
}
