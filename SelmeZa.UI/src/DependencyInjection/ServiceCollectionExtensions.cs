/*
 * Registers the desktop app's parts in a Microsoft.Extensions.DependencyInjection collection
 * through five extension methods. Each method returns the same collection, so startup can chain
 * them. A singleton gives one shared instance for the provider's lifetime, while a transient gives
 * a fresh instance at each resolve, so screen view models start clean each time. Dependencies are
 * looked up only when a service is resolved, so these methods can be called in any order. All of
 * them must run before the provider is built for services that depend on each other.
 */
using Microsoft.Extensions.DependencyInjection;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Devices.Erase.Sanitize;
using SelmeZa.UI.ApplicationNavigation;
using SelmeZa.UI.ApplicationNavigation.Interfaces;
using SelmeZa.UI.ApplicationStates;
using SelmeZa.UI.Controls.FilePicker;
using SelmeZa.UI.Controls.Modal.ViewModels;
using SelmeZa.UI.Helpers;
using SelmeZa.UI.Navigation;
using SelmeZa.UI.Services;
using SelmeZa.UI.Utils;
using SelmeZa.UI.Views;
using SelmeZa.UI.Views.Backup;
using SelmeZa.UI.Views.Base;
using SelmeZa.UI.Views.Clone;
using SelmeZa.UI.Views.Erase;
using SelmeZa.UI.Views.Restore;
using SelmeZa.UI.Controls;
using SelmeZa.UI.Controls.Banners;
using SelmeZa.UI.Controls.FilePicker;
using SelmeZa.UI.Controls.Widgets;
using SelmeZa.UI.Views.BaseViewModels;
using SelmeZa.UI.Views.Dashboard;
using SelmeZa.UI.Views.Dashboard.Widgets;
using SelmeZa.UI.Views.Dashboard.Widgets.Maximized;
using SelmeZa.UI.Views.Dashboard.Widgets.Wrappers;

namespace SelmeZa.UI.DependencyInjection;

/// <summary>
/// Registrations of the desktop app's views, view models, services, helpers and wrappers.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Pairs each screen's view model type with its view type through AddView. It then adds the
    /// navigation map, ApplicationViewFactory and NavigationService, all as singletons.
    /// </summary>
    public static IServiceCollection AddViews(this IServiceCollection services)
    {
        // AddView takes the view model first and the view second in every call.
        services.AddView<DashboardViewModel, DashboardView>();
        services.AddView<BackupViewModel, BackupView>();
        services.AddView<ProgressPanelMaximizedViewModel, ProgressPanelMaximizedView>();
        services.AddView<DonePanelMaximizedViewModel, DonePanelMaximizedView>();
        services.AddView<DevicePanelMaximizedViewModel, DevicePanelMaximizedView>();
        services.AddView<CloneViewModel, CloneView>();
        services.AddView<CloneInProgressViewModel, CloneInProgressView>();
        services.AddView<RestoreViewModel, RestoreView>();
        services.AddView<RestoreInProgressViewModel, RestoreInProgressView>();
        services.AddView<EraseViewModel, EraseView>();
        services.AddView<EraseInProgressViewModel, EraseInProgressView>();
        services.AddView<DrivePageViewModel, DrivePageView>();

        // Maps each ApplicationView to a factory that makes a new view on every call, though the
        // map itself is one shared instance. The indexer-style initializer replaces an earlier
        // entry with the same key instead of throwing, so a repeated key keeps only the last
        // factory. A view with no entry has no factory here. BackupInProgress is the one entry
        // that fetches its view model, through ApplicationServiceLocator, and it does so when the
        // factory runs.
        services.AddSingleton<IReadOnlyDictionary<ApplicationView, Func<ViewBase>>>(new Dictionary<ApplicationView, Func<ViewBase>>
        {
            [ApplicationView.Dashboard] = () => new DashboardView(),
            [ApplicationView.Backup] = () => new BackupView(),
            [ApplicationView.BackupInProgress] = () => new BackupInProgressView(SelmeZa.Common.ApplicationServiceLocator.GetService<BackupInProgressViewModel>()),
            [ApplicationView.DashboardMaximizedProgress] = () => new ProgressPanelMaximizedView(),
            [ApplicationView.DashboardMaximizedDone] = () => new DonePanelMaximizedView(),
            [ApplicationView.DashboardMaximizedDrives] = () => new DevicePanelMaximizedView(),
            [ApplicationView.Clone] = () => new CloneView(),
            [ApplicationView.CloneInProgress] = () => new CloneInProgressView(),
            [ApplicationView.Restore] = () => new RestoreView(),
            [ApplicationView.RestoreInProgress] = () => new RestoreInProgressView(),
            [ApplicationView.Erase] = () => new EraseView(),
            [ApplicationView.EraseInProgress] = () => new EraseInProgressView(),
            [ApplicationView.DrivePage] = () => new DrivePageView(),
        });
        services.AddSingleton<ApplicationViewFactory>();
        services.AddSingleton<NavigationService>();
        return services;
    }

    /// <summary>
    /// Shell and feedback view models are singletons shared by the whole app. Every other view
    /// model is transient, so each resolve builds a new one with fresh state.
    /// </summary>
    public static IServiceCollection AddViewModels(this IServiceCollection services)
    {
        services.AddSingleton<MainWindowsViewModel>();
        services.AddSingleton<NavigationViewModel>();
        services.AddSingleton<FeedbackViewModel>();
        services.AddSingleton<WinPEFeedbackViewModel>();

        services.AddTransient<DashboardViewModel>();
        services.AddTransient<BackupViewModel>();
        services.AddTransient<BackupInProgressViewModel>();
        services.AddTransient<BackupTargetPickerViewModel>();
        services.AddTransient<ProgressWidgetViewModel>();
        services.AddTransient<DoneWidgetViewModel>();
        services.AddTransient<DeviceWidgetViewModel>();
        services.AddTransient<ProgressPanelMaximizedViewModel>();
        services.AddTransient<DonePanelMaximizedViewModel>();
        services.AddTransient<DevicePanelMaximizedViewModel>();
        services.AddTransient<CloneViewModel>();
        services.AddTransient<CloneInProgressViewModel>();
        services.AddTransient<RestoreViewModel>();
        services.AddTransient<RestoreInProgressViewModel>();
        services.AddTransient<EraseViewModel>();
        services.AddTransient<EraseInProgressViewModel>();
        services.AddTransient<SourceTargetSelectionViewModel>();
        services.AddTransient<DeviceListViewModel>();
        services.AddTransient<RestoreSourcePickerViewModel>();
        // ProcessStatisticsViewModel is transient too, so two consumers each get their own copy
        // unless one is handed to the other.
        services.AddTransient<ProcessStatisticsViewModel>();
        services.AddTransient<DevicesCardViewModel>();
        services.AddTransient<StatisticsCardViewModel>();
        services.AddTransient<SectorCopyNoteViewModel>();
        services.AddTransient<DriveLettersNoteViewModel>();
        services.AddTransient<DrivePageViewModel>();
        return services;
    }

    /// <summary>
    /// Services registered as an interface and implementation pair, such as IDialogService with
    /// DialogService, can be resolved only by the interface; asking for DialogService itself would
    /// not find them. The rest are registered by their own class, and all of them are singletons.
    /// </summary>
    public static IServiceCollection AddUIServices(this IServiceCollection services)
    {
        services.AddSingleton<IDialogService, DialogService>();
        services.AddSingleton<INavigationRestrictionsService, NavigationRestrictionsService>();
        services.AddSingleton<IUIThreadService, UIThreadService>();
        services.AddSingleton<IDeviceObservationActivator, NavigationDeviceObservationActivator>();
        services.AddSingleton<IShutdownComputerService, ShutdownComputerService>();
        services.AddSingleton<IRunningSanitizeHandler, ActiveSanitizeAutoStart>();
        services.AddSingleton<WindowSizeService>();
        services.AddSingleton<WinPEResourceService>();
        services.AddSingleton<AttachedProperties>();
        services.AddSingleton<ErrorsHandlingService>();
        services.AddSingleton<IApplicationShutdownService, ApplicationShutdownService>();
        services.AddSingleton<DashboardWidgetStateService>();
        services.AddSingleton<AtaUnlockDialog>();
        services.AddSingleton<UnMountableService>();
        services.AddSingleton<IResolveProcessService, ResolveProcessService>();
        services.AddSingleton<EraseSettingsFactory>();
        return services;
    }

    /// <summary>
    /// Helpers are singletons, registered by their own class.
    /// </summary>
    public static IServiceCollection AddHelpers(this IServiceCollection services)
    {
        services.AddSingleton<UIHelper>();
        services.AddSingleton<AutomationToolHelper>();
        return services;
    }

    /// <summary>
    /// Wrappers are transient, so each resolve gives a new one.
    /// </summary>
    public static IServiceCollection AddWrappers(this IServiceCollection services)
    {
        services.AddTransient<DeviceWidgetWrapper>();
        services.AddTransient<ProgressWidgetViewModelWrapper>();
        return services;
    }
}
