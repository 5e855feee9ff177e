using SelmeZa.Common;
using SelmeZa.UI.Views;
using SelmeZa.UI.Views.Dashboard;
using SelmeZa.UI.Views.Dashboard.Widgets.Maximized;

namespace SelmeZa.UI.DependencyInjection;

/// <summary>
/// Gives views their view models from the application's services; each read resolves again, so a
/// screen gets a fresh view model every time it is opened.
/// </summary>
public class ViewModelsLocator
{
    public MainWindowsViewModel MainWindowsViewModel => ApplicationServiceLocator.GetService<MainWindowsViewModel>();
    public DashboardViewModel DashboardViewModel => ApplicationServiceLocator.GetService<DashboardViewModel>();
    public ProgressPanelMaximizedViewModel ProgressPanelMaximizedViewModel => ApplicationServiceLocator.GetService<ProgressPanelMaximizedViewModel>();
    public DonePanelMaximizedViewModel DonePanelMaximizedViewModel => ApplicationServiceLocator.GetService<DonePanelMaximizedViewModel>();
    public DevicePanelMaximizedViewModel DevicePanelMaximizedViewModel => ApplicationServiceLocator.GetService<DevicePanelMaximizedViewModel>();
    public DrivePageViewModel DrivePageViewModel => ApplicationServiceLocator.GetService<DrivePageViewModel>();
}
