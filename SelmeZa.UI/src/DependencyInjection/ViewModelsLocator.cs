/*
 * Exposes one property per screen and panel view model, each of which asks
 * ApplicationServiceLocator for an instance of its type. The locator keeps no instances of its
 * own, so anything binding to a property gets whatever the service registration hands out at that
 * moment.
 */
using SelmeZa.Common;
using SelmeZa.UI.Controls.Banners;
using SelmeZa.UI.Views;
using SelmeZa.UI.Views.Clone;
using SelmeZa.UI.Views.Erase;
using SelmeZa.UI.Views.Restore;
using SelmeZa.UI.Views.Dashboard;
using SelmeZa.UI.Views.Dashboard.Widgets.Maximized;

namespace SelmeZa.UI.DependencyInjection;

/// <summary>
/// Gives views their view models from the application's services; each read resolves again, so a
/// screen gets a fresh view model every time it is opened.
/// </summary>
public class ViewModelsLocator
{
    /// <summary>
    /// Every read calls GetService again. Whether two reads return the same object depends on how
    /// the type is registered, not on this class.
    /// </summary>
    public MainWindowsViewModel MainWindowsViewModel => ApplicationServiceLocator.GetService<MainWindowsViewModel>();
    public DashboardViewModel DashboardViewModel => ApplicationServiceLocator.GetService<DashboardViewModel>();
    public SelmeZa.UI.Views.Backup.BackupViewModel BackupViewModel => ApplicationServiceLocator.GetService<SelmeZa.UI.Views.Backup.BackupViewModel>();
    public ProgressPanelMaximizedViewModel ProgressPanelMaximizedViewModel => ApplicationServiceLocator.GetService<ProgressPanelMaximizedViewModel>();
    public DonePanelMaximizedViewModel DonePanelMaximizedViewModel => ApplicationServiceLocator.GetService<DonePanelMaximizedViewModel>();
    public DevicePanelMaximizedViewModel DevicePanelMaximizedViewModel => ApplicationServiceLocator.GetService<DevicePanelMaximizedViewModel>();
    public CloneViewModel CloneViewModel => ApplicationServiceLocator.GetService<CloneViewModel>();
    public CloneInProgressViewModel CloneInProgressViewModel => ApplicationServiceLocator.GetService<CloneInProgressViewModel>();
    public RestoreViewModel RestoreViewModel => ApplicationServiceLocator.GetService<RestoreViewModel>();
    public RestoreInProgressViewModel RestoreInProgressViewModel => ApplicationServiceLocator.GetService<RestoreInProgressViewModel>();
    public EraseViewModel EraseViewModel => ApplicationServiceLocator.GetService<EraseViewModel>();
    public EraseInProgressViewModel EraseInProgressViewModel => ApplicationServiceLocator.GetService<EraseInProgressViewModel>();
    public SectorCopyNoteViewModel SectorCopyNoteViewModel => ApplicationServiceLocator.GetService<SectorCopyNoteViewModel>();
    public DriveLettersNoteViewModel DriveLettersNoteViewModel => ApplicationServiceLocator.GetService<DriveLettersNoteViewModel>();
    public DrivePageViewModel DrivePageViewModel => ApplicationServiceLocator.GetService<DrivePageViewModel>();
}
