/*
 * Backs the maximized panel of finished processes. On navigation it loads them behind a loading
 * dialog, wraps each in a DoneProcessViewModel and shows them through a DataGridCollectionView. A
 * tri-state select-all flag and per-row IsSelected handlers keep each other in step, with a flag
 * that stops them re-entering each other. Deleting asks for confirmation, removes the rows from
 * the view collection at once and deletes them from the repository on a background task. A
 * settings subscription, added on navigation and removed when leaving, switches the metric column
 * between speed and serial number, changing its header, width and sortability.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Collections;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using SelmeZa.BL.Processes;
using SelmeZa.Common;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Models;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities.UserInteraction;
using SelmeZa.UI.ApplicationStates;
using SelmeZa.UI.Controls.Modal.BasePopups;
using SelmeZa.UI.Helpers;
using SelmeZa.UI.Models.Dashboard;
using SelmeZa.UI.Services;
using SelmeZa.UI.Utils;
using DatabaseProcessEntity = SelmeZa.Domain.Entities.DB.ProcessEntity;
using DatabaseApplicationSettingsEntity = SelmeZa.Domain.Entities.DB.ApplicationSettingsEntity;

namespace SelmeZa.UI.Views.Dashboard.Widgets.Maximized;

public partial class DonePanelMaximizedViewModel : PanelMaximizedBaseViewModel
{
    
    #region Read Only Properties

    
    private readonly IDoneProcessService __DoneProcessService;
    private readonly IProcessesRepository __ProcessesRepository;
    private readonly IStartupArguments __StartupArguments;
    private readonly IApplicationSettingsRepository __ApplicationSettingsRepository;
    
    protected override DashboardWidgetState DashboardWidgetState { get; } = 
        DashboardWidgetState.DonePanelMaximized;

    /// <summary>
    /// The default sort is the column whose property path is DoneProcessViewModel.Type.
    /// </summary>
    protected override Func<string, bool> DefaultSortCondition => x => x == nameof(DoneProcessViewModel.Type);

    /// <summary>
    /// When serial numbers are shown, the ReadSpeed and WriteSpeed paths report as not sortable and
    /// every other path stays sortable. When they are off, every path is sortable.
    /// </summary>
    protected override bool IsSortEnabled(string propertyPath)
    {
        if (!__IsDashboardSerialNumbersEnabled)
            return true;

        return propertyPath != nameof(DoneProcessViewModel.ReadSpeed)
               && propertyPath != nameof(DoneProcessViewModel.WriteSpeed);
    }

    #endregion
    
    #region Settable Properties

    /// <summary>
    /// This is set while the select-all setter pushes its value into the rows. It makes
    /// OnIsSelectedChanged ignore the row events that loop raises, and stops the setter from
    /// running again inside itself.
    /// </summary>
    private bool __IsAllSelectedChanging;

    /// <summary>
    /// A value of null means some rows are selected but not all of them.
    /// </summary>
    private bool? __IsAllSelected = false;

    public bool? IsAllSelected
    {
        get => __IsAllSelected;
        set
        {
            if (__IsAllSelectedChanging)
                return;

            SetProperty(ref __IsAllSelected, value);

            __IsAllSelectedChanging = true;
            // Only true or false is copied to the rows. The null state leaves each row's own
            // selection as it is.
            if (IsAllSelected != null)
            {
                foreach (DoneProcessViewModel el in __FinishedProcesses)
                    el.IsSelected = IsAllSelected.Value;
            }
            __IsAllSelectedChanging = false;

            // This evaluates to true only when IsAllSelected is true. Both null and false hide the
            // delete button.
            IsDeleteButtonVisible = !(!IsAllSelected.HasValue || !IsAllSelected.GetValueOrDefault());
        }
    }

    [ObservableProperty]
    private bool __IsDeleteButtonVisible = false;

    [ObservableProperty]
    private bool __IsEmptyGrid = false;
    
    [ObservableProperty]
    private bool __IsDataGridVisible = false;
    
    /// <summary>
    /// This caches the settings flag. Only UpdateMetricHeader writes it, so it also tells that
    /// method whether the mode actually changed.
    /// </summary>
    private bool __IsDashboardSerialNumbersEnabled;
    
    public bool IsMetricSortable => !__IsDashboardSerialNumbersEnabled;

    /// <summary>
    /// In serial number mode the metric column takes the remaining width as one star unit.
    /// Otherwise it sizes to its content.
    /// </summary>
    public DataGridLength MetricColumnWidth => __IsDashboardSerialNumbersEnabled
        ? new DataGridLength(1, DataGridLengthUnitType.Star)
        : DataGridLength.Auto;

    [ObservableProperty]
    private ObservableCollection<DoneProcessViewModel> __DoneSelectedProcesses
        = new ObservableCollection<DoneProcessViewModel>();

    [ObservableProperty]
    private string __MetricHeader = Str.Get(nameof(StringConstants.Speed));

    #endregion
    
    #region Navigation properties

    /// <summary>
    /// Rows are replaced on each load and set to null after navigating away, so code that runs
    /// later has to check for null.
    /// </summary>
    private ObservableCollection<DoneProcessViewModel> __FinishedProcesses
        = new ObservableCollection<DoneProcessViewModel>();

    #endregion

    #region Constructors

    public DonePanelMaximizedViewModel(IDoneProcessService doneProcessService,
                                       IProcessesRepository processesRepository,
                                       UIHelper uiHelper,
                                       AutomationToolHelper automationToolHelper,
                                       DashboardWidgetStateService dashboardWidgetStateService,
                                       IStartupArguments startupArguments,
                                       IApplicationSettingsRepository applicationSettingsRepository)
        : base (uiHelper, automationToolHelper, dashboardWidgetStateService)
    {
        __DoneProcessService = doneProcessService;
        __ProcessesRepository = processesRepository;
        __StartupArguments = startupArguments;
        __ApplicationSettingsRepository = applicationSettingsRepository;
    }

    #endregion
    
    #region Commands

    /// <summary>
    /// Both Ok and Yes confirm. Any other dialog result leaves the rows untouched. Because the
    /// method is async void, its exceptions cannot reach a caller, so they are caught and logged
    /// here, including failures from the repository deletion.
    /// </summary>
    [RelayCommand]
    private async void DeleteSelectedItems()
    {
        try
        {
            UserRequestModel userRequestModel = new UserRequestModel()
            {
                UserRequest = UserRequest.DeleteRowsFromDonePanel
            };

            var deleteItemsDialogResult = await __DialogService.ShowDialog(userRequestModel);
            switch (deleteItemsDialogResult)
            {
                case DialogResult.Ok:
                case DialogResult.Yes:
                    await DeleteSelectedProcesses();
                    UpdatePagination();
                    break;
                
                default:
                    return;
            }
        }
        catch(Exception ex)
        {
            this.__Logger.LogError(ex, "Failed to delete selected items");
        }
    }

    #endregion

    #region Event handlers

    /// <summary>
    /// The base handling runs first. Then only the first added item, if it is a
    /// DoneProcessViewModel, is navigated to.
    /// </summary>
    protected override void SelectedChanged(SelectionChangedEventArgs selectionChangedEventArgs)
    {
        base.SelectedChanged(selectionChangedEventArgs);

        if (selectionChangedEventArgs.AddedItems.OfType<DoneProcessViewModel>().FirstOrDefault() is { } newProcess)
            NavigateToProcess(newProcess);
    }

    protected override void OnDataGridCurrentItemChanged()
    {
        base.OnDataGridCurrentItemChanged();

        if (DataGridCollection.CurrentItem is DoneProcessViewModel process)
            NavigateToProcess(process);
    }

    #endregion

    #region Methods


    /// <summary>
    /// The grid stays hidden while loading. The loading threshold falls back to 1000 when the
    /// startup argument is zero or negative; for example, -5 becomes 1000. Cancelling shows the
    /// grid again and navigates back without building any rows.
    /// </summary>
    private async Task UpdateDoneProcesses()
    {
        try
        {
            this.IsDataGridVisible = false;
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            Task<List<ProcessModel>> loadingTask =
                this.__DoneProcessService.GetAllFinishedProcesses(cancellationTokenSource);

            var uiLoadTh = __StartupArguments.UILoadingThreshold > 0 ? __StartupArguments.UILoadingThreshold : 1000;
            var result = await __DialogService.ShowLoading(new LoadingParameter<List<ProcessModel>>(loadingTask,
                nameof(StringConstants.FetchingTheData),
                uiLoadTh,
                cancellationTokenSource));
            if (result == DialogResult.Cancel)
            {
                this.IsDataGridVisible = true;
                __NavigationService.NavigateBack();
                return;
            }

            var finishedProcesses = await loadingTask;
            // Settings are read before the rows are built, so every row and the header start in
            // the same mode.
            var applicationSettings = __ApplicationSettingsRepository.FindLastOrCreate();
            var showDashboardSerialNumbers = applicationSettings.IsDashboardSerialNumbersEnabled;
            this.UpdateMetricHeader(showDashboardSerialNumbers);
            this.__FinishedProcesses = new ObservableCollection<DoneProcessViewModel>(
                finishedProcesses.Select(x => new DoneProcessViewModel(x, showDashboardSerialNumbers)));

            // A new view wraps the new collection. Row handlers are attached only after this,
            // because SubscribeToPropertyChanged walks DataGridCollection.
            this.DataGridCollection = new DataGridCollectionView(this.__FinishedProcesses);
            this.IsEmptyGrid = !this.__FinishedProcesses.Any();
            this.IsDataGridVisible = true;
            
            SubscribeToPropertyChanged();
        }
        catch (Exception ex)
        {
            // On failure the grid is shown again so the panel is not left hidden.
            this.IsDataGridVisible = true;
            this.__Logger.LogError(ex, "Failed to update done processes");
        }
    }
    
    /// <summary>
    /// Selection is recounted over SourceCollection, which holds all rows. For example, with 5
    /// rows: 5 selected gives true, 2 selected gives null, and 0 selected gives false.
    /// </summary>
    private void OnIsSelectedChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(DoneProcessViewModel.IsSelected))
            return;

        // These are events raised by the select-all loop itself. They are skipped so the recount
        // does not overwrite the value being applied.
        if (__IsAllSelectedChanging)
            return;
        
        var allItems = DataGridCollection.SourceCollection
            .OfType<DoneProcessViewModel>()
            .ToList();
        
        var totalCount = allItems.Count;
        var selectedCount = allItems.Count(item => item.IsSelected);

        if (totalCount == selectedCount)
            IsAllSelected = true;
        else if (selectedCount > 0 && totalCount != selectedCount)
        {
            // Not all selected
            IsAllSelected = null;
        }
        else
        {
            // No one selected
            IsAllSelected = false;
        }
    }

    /// <summary>
    /// Rows are reached through the view. Each row gets OnIsSelectedChanged, so row selection feeds
    /// back into IsAllSelected.
    /// </summary>
    protected override void SubscribeToPropertyChanged()
    {
        base.SubscribeToPropertyChanged();

        if (DataGridCollection != null)
        {
            foreach (var item in DataGridCollection.OfType<DoneProcessViewModel>())
            {
                item.PropertyChanged += OnIsSelectedChanged;
            }
        }
    }

    /// <summary>
    /// This mirrors SubscribeToPropertyChanged over the same view, so rows detach the same handler
    /// they were given.
    /// </summary>
    protected override void UnsubscribeFromPropertyChanged()
    {
        base.UnsubscribeFromPropertyChanged();

        if (DataGridCollection != null)
        {
            foreach (var item in DataGridCollection.OfType<DoneProcessViewModel>())
            {
                item.PropertyChanged -= OnIsSelectedChanged;
            }
        }
    }

    /// <summary>
    /// The selected rows are copied to a list before removal. The repository delete starts on the
    /// thread pool while the rows are taken out of the UI collection.
    /// </summary>
    private async Task DeleteSelectedProcesses()
    {
        var selectedProcesses = this.__FinishedProcesses.OfType<DoneProcessViewModel>()
            .Where(it => it.IsSelected)
            .ToList();
        
        Task deleteTask = Task.Run(() => 
        {
            __ProcessesRepository.DeleteMany(selectedProcesses.Select(it => it.Id));
        });

        // 1. Unsubscribe from events before initiating deletion
        foreach (var process in selectedProcesses)
        {
            process.PropertyChanged -= OnIsSelectedChanged;
        }

        // 2. Delete processes from VM collection
        this.__FinishedProcesses.RemoveMany(selectedProcesses);
        // The view is refreshed to reflect the removals. Then IsAllSelected is set to false, which
        // clears selection on the remaining rows and hides the delete button.
        this.DataGridCollection.Refresh();
        this.IsAllSelected = false;
        this.IsEmptyGrid = !this.__FinishedProcesses.Any();

        // The delete task is awaited last, so a repository failure surfaces in
        // DeleteSelectedItems' catch after the rows have already left the grid.
        await deleteTask;
    }

    /// <summary>
    /// Returns early after OnNavigatedFrom has nulled the rows. The work is posted through
    /// PostInUIThread so rows and header change on the UI thread.
    /// </summary>
    private void OnSettingsUpdated(object? sender, DatabaseApplicationSettingsEntity settings)
    {
        if (this.__FinishedProcesses == null)
            return;

        this.__UIThreadService.PostInUIThread(() =>
        {
            foreach (DoneProcessViewModel process in this.__FinishedProcesses)
            {
                process.SetDashboardSerialNumbersEnabled(settings.IsDashboardSerialNumbersEnabled);
            }

            this.UpdateMetricHeader(settings.IsDashboardSerialNumbersEnabled);
        });
    }

    /// <summary>
    /// The header text is always reset. Change notifications and any re-sort happen only when the
    /// cached flag actually flips.
    /// </summary>
    private void UpdateMetricHeader(bool isDashboardSerialNumbersEnabled)
    {
        var wasDashboardSerialNumbersEnabled = __IsDashboardSerialNumbersEnabled;
        __IsDashboardSerialNumbersEnabled = isDashboardSerialNumbersEnabled;

        this.MetricHeader = isDashboardSerialNumbersEnabled
            ? Str.Get(nameof(StringConstants.SerialNumber))
            : Str.Get(nameof(StringConstants.Speed));

        if (wasDashboardSerialNumbersEnabled == __IsDashboardSerialNumbersEnabled)
            return;

        OnPropertyChanged(nameof(IsMetricSortable));
        OnPropertyChanged(nameof(MetricColumnWidth));

        if (DataGridCollection == null)
            return;

        // A re-sort is needed only when the current sort uses a metric sort value, since those
        // values depend on the mode. For example, switching from speed to serial while sorted by
        // SourceMetricSortValue refreshes the view.
        if (SortBy is { HasPropertyPath: true } &&
            (SortBy.PropertyPath == nameof(DoneProcessViewModel.SourceMetricSortValue) ||
             SortBy.PropertyPath == nameof(DoneProcessViewModel.TargetMetricSortValue)))
        {
            DataGridCollection.Refresh();
        }
    }

    #endregion

    #region Public methods

    public override void OnNavigated(object? navigationModel = null)
    {
        base.OnNavigated(navigationModel);
        // Removing the handler before adding it keeps a single subscription when the view is
        // navigated to again.
        __ApplicationSettingsRepository.SettingsUpdated -= OnSettingsUpdated;
        __ApplicationSettingsRepository.SettingsUpdated += OnSettingsUpdated;
        // The load is not awaited. UpdateDoneProcesses catches and logs its own errors.
        UpdateDoneProcesses();
    }

    public override void OnNavigatedFrom()
    {
        base.OnNavigatedFrom();
        __ApplicationSettingsRepository.SettingsUpdated -= OnSettingsUpdated;
        // The rows are cleared before the field is nulled, so the bound view sees the reset. The
        // null is what OnSettingsUpdated checks for.
        __FinishedProcesses.Clear();
        __FinishedProcesses = null!;
    }

    #endregion
}
