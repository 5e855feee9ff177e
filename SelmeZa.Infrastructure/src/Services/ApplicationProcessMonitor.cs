/*
 * Reports whether application work is still running. It first checks for any process listed by the
 * running-processes service, then for any local process named "mdcli".
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Process;

namespace SelmeZa.Infrastructure.Services;

public class ApplicationProcessMonitor : IApplicationProcessMonitor
{
    private readonly ILogger<ApplicationProcessMonitor> __Logger;
    private readonly IRunningProcessesService __RunningProcessesService;

    public ApplicationProcessMonitor(
        ILogger<ApplicationProcessMonitor> logger,
        IRunningProcessesService runningProcessesService)
    {
        __Logger = logger;
        __RunningProcessesService = runningProcessesService;
    }

    public bool IsApplicationProcessesRunning()
    {
        if (__RunningProcessesService.GetRunningProcesses().Any())
        {
            __Logger.LogInformation("Imaging process is running. Application process is running.");
            return true;
        }

        // cliCount is a bool: true when at least one local process has that name. It is also the
        // method's result.
        var cliCount = System.Diagnostics.Process.GetProcessesByName("mdcli").Any();
        if (cliCount)
        {
            __Logger.LogInformation("CLI process is running. Application process is running.");
        }
        return cliCount;
    }
}
