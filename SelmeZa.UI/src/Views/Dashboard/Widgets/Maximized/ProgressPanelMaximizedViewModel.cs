/*
 * Shows the maximized progress panel as a data grid of in-progress processes. On navigation it
 * reads the serial-number setting, subscribes to settings changes and has the wrapper fill
 * InProgressProcesses. It then builds the grid view over that same collection. Selecting a row
 * navigates to that process. Leaving unsubscribes from settings and disposes the wrapper, so
 * OnNavigated and OnNavigatedFrom are expected to be called in pairs.
 */
using System;
using System.Collections.ObjectModel;
using Avalonia.Collections;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Domain.Entities.DB;
using SelmeZa.UI.ApplicationStates;
using SelmeZa.UI.Helpers;
using SelmeZa.UI.Models.Dashboard;
using SelmeZa.UI.Services;
using SelmeZa.UI.Views.Dashboard.Widgets.Wrappers;

namespace SelmeZa.UI.Views.Dashboard.Widgets.Maximized;

public partial class ProgressPanelMaximizedViewModel(
    UIHelper uiHelper,
    AutomationToolHelper automationToolHelper,
    ProgressWidgetViewModelWrapper progressWidgetViewModelWrapper,
    DashboardWidgetStateService dashboardWidgetStateService,
    IApplicationSettingsRepository applicationSettingsRepository)
    : PanelMaximizedBaseViewModel(uiHelper, automationToolHelper, dashboardWidgetStateService)
{
    protected override DashboardWidgetState DashboardWidgetState => DashboardWidgetState.ProgressPanelMaximized;
    /// <summary>
    /// The default sort condition picks the column whose name equals the Type property of
    /// ProgressProcessViewModel.
    /// </summary>
    protected override Func<string, bool> DefaultSortCondition => static x => x == nameof(ProgressProcessViewModel.Type);
    /// <summary>
    /// One star fills the remaining width when serial numbers are on; a width of zero hides the
    /// column without removing it.
    /// </summary>
    public DataGridLength SerialColumnWidth => IsDashboardSerialNumbersEnabled
        ? new DataGridLength(1, DataGridLengthUnitType.Star)
        : new DataGridLength(0);

    [ObservableProperty] public partial ObservableCollection<ProgressProcessViewModel> InProgressProcesses { get; set; } = [];

    [ObservableProperty] public partial bool IsDashboardSerialNumbersEnabled { get; set; }

    public override void OnNavigated(object navigationModel = null)
    {
        base.OnNavigated(navigationModel);

        IsDashboardSerialNumbersEnabled = _applicationSettingsRepository.FindLastOrCreate()
            .IsDashboardSerialNumbersEnabled;
        // Detaching before attaching keeps repeated navigations from registering the handler
        // twice.
        _applicationSettingsRepository.SettingsUpdated -= OnSettingsUpdated;
        _applicationSettingsRepository.SettingsUpdated += OnSettingsUpdated;

        _ProgressWidgetViewModelWrapper.Load(InProgressProcesses);

        // The view wraps the collection the wrapper just loaded, so Load must run before it.
        DataGridCollection = new DataGridCollectionView(InProgressProcesses);
        SubscribeToPropertyChanged();
    }

    public override void OnNavigatedFrom()
    {
        base.OnNavigatedFrom();
        _applicationSettingsRepository.SettingsUpdated -= OnSettingsUpdated;
        _ProgressWidgetViewModelWrapper.Dispose();
    }

    protected override void OnDataGridCurrentItemChanged()
    {
        base.OnDataGridCurrentItemChanged();
        if (DataGridCollection.CurrentItem is ProgressProcessViewModel process) NavigateToProcess(process, false);
    }

    private void OnSettingsUpdated(object sender, ApplicationSettingsEntity settings)
    {
        // The setting is applied through the UI-thread service rather than on the thread that
        // raised the event.
        __UIThreadService.PostInUIThread(() =>
        {
            IsDashboardSerialNumbersEnabled = settings.IsDashboardSerialNumbersEnabled;
        });
    }

    /// <summary>
    /// SerialColumnWidth is computed and raises no notification of its own, so one is raised here
    /// whenever the flag changes.
    /// </summary>
    partial void OnIsDashboardSerialNumbersEnabledChanged(bool value)
        => OnPropertyChanged(nameof(SerialColumnWidth));

    #region Fields

    private readonly ProgressWidgetViewModelWrapper _ProgressWidgetViewModelWrapper = progressWidgetViewModelWrapper;
    private readonly IApplicationSettingsRepository _applicationSettingsRepository = applicationSettingsRepository;

    #endregion
}
