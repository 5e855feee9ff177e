/*
 * Exposes a live count of running processes for navigation bindings. The constructor subscribes to
 * the service's update event and takes an initial count. Each update recounts through the service,
 * and Dispose removes the subscription.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.Common.Interfaces.Process;

namespace SelmeZa.UI.Navigation;

public partial class NavigationViewModel : ObservableObject, IDisposable
{
    private readonly IRunningProcessesService? __RunningProcessesService;

    /// <summary>
    /// The toolkit generates the RunningProcessCount property with change notification from this
    /// field.
    /// </summary>
    [ObservableProperty]
    private int __RunningProcessCount;
    
    public NavigationViewModel(IRunningProcessesService runningProcessesService)
    {
        __RunningProcessesService = runningProcessesService;
        __RunningProcessesService.ProcessesUpdated += RunningProcessesServiceOnProcessesUpdated;
        
        RunningProcessCount = __RunningProcessesService.GetRunningProcesses().Count();
    }

    private void RunningProcessesServiceOnProcessesUpdated(object? sender, IEnumerable<IProcess> e)
    {
        // Ignores the event payload and queries the service again, so the count always reflects
        // GetRunningProcesses.
        RunningProcessCount = __RunningProcessesService!.GetRunningProcesses().Count();
    }

    public void Dispose()
    {
        // unsubscribe events
        if (__RunningProcessesService != null)
            __RunningProcessesService.ProcessesUpdated -= RunningProcessesServiceOnProcessesUpdated;
    }
}
