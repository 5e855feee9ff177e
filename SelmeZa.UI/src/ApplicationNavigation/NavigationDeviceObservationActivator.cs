/*
 * Turns navigation into an on/off signal for device observation. Initialize must be called once:
 * it sets IsActive from the current view and subscribes to Navigated. After that, ActiveChanged
 * fires only when a navigation flips the flag, and Dispose unsubscribes.
 */
using SelmeZa.Common.Interfaces.Devices;

namespace SelmeZa.UI.ApplicationNavigation;

public sealed class NavigationDeviceObservationActivator : IDeviceObservationActivator, IDisposable
{
    public event EventHandler<bool>? ActiveChanged;
    private readonly NavigationService __NavigationService;

    private bool __IsActive;
    public bool IsActive => __IsActive;

    public NavigationDeviceObservationActivator(NavigationService navigationService)
    {
        __NavigationService = navigationService;
    }

    public void Initialize()
    {
        __IsActive = Map(__NavigationService.CurrentView);
        __NavigationService.Navigated += OnNavigated;
    }

    private void OnNavigated(object? sender, ApplicationView view)
    {
        bool next = Map(view);
        // Moving between two active views, for example Dashboard to Clone, keeps the flag true and
        // raises no event.
        if (next == __IsActive) return;

        __IsActive = next;
        ActiveChanged?.Invoke(this, __IsActive);
    }

    /// <summary>
    /// Every in-progress view, and any view not listed here, maps to false.
    /// </summary>
    private static bool Map(ApplicationView view)
    {
        return view switch
        {
            ApplicationView.Dashboard => true,
            ApplicationView.Erase => true,
            ApplicationView.Clone => true,
            ApplicationView.Backup => true,
            ApplicationView.Restore => true,
            ApplicationView.DrivePage => true,
            ApplicationView.DashboardMaximizedDrives => true,
            _ => false
        };
    }

    public void Dispose()
    {
        if (__NavigationService is null)
            return;

        __NavigationService.Navigated -= OnNavigated;
    }
}
