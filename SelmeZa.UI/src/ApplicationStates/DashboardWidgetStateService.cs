/*
 * Remembers one panel-maximized state per dashboard layout, in memory. Save overwrites any earlier
 * entry for that layout. Resolve returns the stored value, or logs a warning and returns null when
 * nothing was saved for the layout, so callers must handle null.
 */
using Microsoft.Extensions.Logging;

namespace SelmeZa.UI.ApplicationStates;

public class DashboardWidgetStateService
{
    private readonly Dictionary<DashboardWidgetState, DashboardPanelMaximizedState> __StatesMap;
    private readonly ILogger<DashboardWidgetStateService>                           __Logger;

    public DashboardWidgetStateService(ILogger<DashboardWidgetStateService> logger)
    {
        __Logger    = logger;
        __StatesMap = new Dictionary<DashboardWidgetState, DashboardPanelMaximizedState>();
    }

    public void Save(DashboardWidgetState appState, DashboardPanelMaximizedState state)
    {
        __StatesMap[appState] = state;
    }


    public DashboardPanelMaximizedState? Resolve(DashboardWidgetState appState)
    {
        if (__StatesMap.TryGetValue(appState, out DashboardPanelMaximizedState state))
        {
            return state;
        }

        __Logger.LogWarning($"Can't resolve application state => {appState}");
        return null;
    }
}
