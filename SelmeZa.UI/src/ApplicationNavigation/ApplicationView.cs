namespace SelmeZa.UI.ApplicationNavigation;

/// <summary>
/// The screens the main frame can show.
/// </summary>
public enum ApplicationView
{
    Dashboard,
    DashboardMaximizedProgress,
    DashboardMaximizedDrives,
    DashboardMaximizedDone,
    Clone,
    CloneInProgress,
    Backup,
    BackupInProgress,
    Restore,
    RestoreInProgress,
    Erase,
    EraseInProgress,
    DrivePage
}
