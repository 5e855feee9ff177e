using Microsoft.Extensions.DependencyInjection;
using SelmeZa.BL.Backup;
using SelmeZa.BL.Clone;
using SelmeZa.BL.Erase;
using SelmeZa.BL.Restore;
using SelmeZa.BL.Settings;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;

namespace SelmeZa.BL;

/// <summary>
/// Builds processes from the container; each call gets a new process.
/// </summary>
public class ProcessFactory(IServiceProvider serviceProvider)
{
    /// <summary>
    /// A new process set up with the client and settings; null when setup fails or is declined.
    /// </summary>
    public IProcess GetProcess<T>(ProcessFactoryParams<T> processParams) where T : IBaseSettings
    {
        var process = (IProcess)GetProcessService(processParams.ProcessType);
        return process.Setup(processParams.Client, processParams.ProcessSettings);
    }

    /// <summary>
    /// A new process of the type that is not set up, e.g. to show a finished one.
    /// </summary>
    public object GetProcessService(ProcessType processType) => processType switch
    {
        ProcessType.Clone => serviceProvider.GetRequiredService<CloneProcess>(),
        ProcessType.Backup => serviceProvider.GetRequiredService<BackupProcess>(),
        ProcessType.Restore => serviceProvider.GetRequiredService<RestoreProcess>(),
        ProcessType.Erase => serviceProvider.GetRequiredService<EraseProcess>(),
        _ => throw new ArgumentOutOfRangeException(nameof(processType), processType, null)
    };
}
