using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using SelmeZa.Common;
using SelmeZa.Common.Properties;
using SelmeZa.UI.Comparers;
using SelmeZa.UI.Helpers;
using SelmeZa.UI.Models.Dashboard;
using SelmeZa.UI.Services;
using SelmeZa.UI.Utils;

namespace SelmeZa.UI.Views.Dashboard;

/// <summary>
/// Represents a maximized progress panel that displays the progress of multiple processes.
/// </summary>
public partial class ProgressPanelMaximized : UserControl
{
    /// <summary>
    /// Gets the UI helper.
    /// </summary>
    private readonly UIHelper __UIHelper;

    /// <summary>
    /// Gets the automation tool helper.
    /// </summary>
    private readonly AutomationToolHelper __AutomationToolHelper;

    /// <summary>
    /// Gets the items disposable.
    /// </summary>
    private readonly List<IDisposable> __ItemsDisposable = new();


    /// <summary>
    /// Gets the ProcessTypeComparer.
    /// </summary>
    private static ProcessTypeComparer
        ProcessTypeComparer { get; } = new ProcessTypeComparer();

    /// <summary>
    /// Gets the collection view for data grid.
    /// </summary>
    private DataGridCollectionView? __DataGridCollection;

    /// <summary>
    /// Gets the empty state message.
    /// </summary>
    public string EmptyStateMessage { get; } = StringConstants.Progress_Widget_EmptyState;

    /// <summary>
    /// Represents a maximized progress panel that displays the progress of multiple processes.
    /// </summary>
    public ProgressPanelMaximized()
    {
        InitializeComponent();
        // The subscription is kept in __ItemsDisposable so it is disposed when the panel leaves
        // the visual tree. InitializeComponent runs first because InitializeTable needs
        // MaximizedProgressMainDataGrid to exist.
        __ItemsDisposable.Add(ProcessesProperty.Changed.Subscribe(InitializeTable));
        __UIHelper = ApplicationServiceLocator.GetService<UIHelper>();
        __AutomationToolHelper = ApplicationServiceLocator.GetService<AutomationToolHelper>();
    }

    /// <summary>
    /// Initializes the table with the given processes.
    /// </summary>
    /// <param name="obj">The processes to initialize the table with.</param>
    private void InitializeTable(AvaloniaPropertyChangedEventArgs<ObservableCollection<ProgressProcessViewModel>> obj)
    {
        if (!ReferenceEquals(obj.Sender, this))
            return;

        // A null collection returns early, so the grid keeps whatever view it already had.
        if (obj.NewValue.Value == null)
            return;

        // Each new collection gets a new view, which starts with no sort descriptions. The stored
        // SortBy is added back only in OnLoadedDataGrid.
        __DataGridCollection = new DataGridCollectionView(obj.NewValue.Value);
        // Position -1 puts the current item before the first row, so no row starts out selected.
        __DataGridCollection.MoveCurrentToPosition(-1);
        MaximizedProgressMainDataGrid.ItemsSource = __DataGridCollection;
    }

    /// <summary>
    /// Represents the selected item property.
    /// </summary>
    public static readonly StyledProperty<ProgressProcessViewModel?> SelectedItemProperty
        = AvaloniaProperty.Register<ProgressPanelMaximized, ProgressProcessViewModel?>(nameof(SelectedItem));

    /// <summary>
    /// Gets or sets the selected item.
    /// </summary>
    /// <value>
    /// The selected item.
    /// </value>
    public ProgressProcessViewModel? SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    /// <summary>
    /// Gets or sets the collection of progress processes.
    /// </summary>
    /// <value>
    /// The collection of progress processes.
    /// </value>
    public static readonly StyledProperty<ObservableCollection<ProgressProcessViewModel>?> ProcessesProperty
        = AvaloniaProperty.Register<ProgressPanelMaximized, ObservableCollection<ProgressProcessViewModel>?>(
            nameof(Processes));

    /// <summary>
    /// Assigning this property rebuilds the table through the Changed subscription made in the
    /// constructor.
    /// </summary>
    public ObservableCollection<ProgressProcessViewModel>? Processes
    {
        get => GetValue(ProcessesProperty);
        set => SetValue(ProcessesProperty, value);
    }

    /// <summary>
    /// Represents the sort property.
    /// </summary>
    public static readonly StyledProperty<DataGridSortDescription?> SortByProperty
        = AvaloniaProperty.Register<ProgressPanelMaximized, DataGridSortDescription?>(nameof(SortBy));

    /// <summary>
    /// Gets or sets the sort description.
    /// </summary>
    /// <value>
    /// The sort description.
    /// </value>
    public DataGridSortDescription? SortBy
    {
        get => GetValue(SortByProperty);
        set => SetValue(SortByProperty, value);
    }

    /// <summary>
    /// Is called when an element is removed from the visual tree.
    /// Disposes the subscriptions.
    /// </summary>
    /// <param name="e">The event args.</param>
    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);

        // The subscriptions are created only in the constructor, so after this runs the panel no
        // longer reacts to new Processes values.
        __ItemsDisposable.ForEach(i => i.Dispose());
    }

    /// <summary>
    /// Represents the event handler for when the data grid is loaded.
    /// </summary>
    private void OnLoadedDataGrid(object? sender, RoutedEventArgs e)
    {
        var dataGrid = sender as DataGrid;
        var dataGridRowsPresenter = __UIHelper.FindDataGridRowsPresenter(MaximizedProgressMainDataGrid);
        // For this grid the prefix becomes "MaximizedProgressMainDataGrid_GridRow". If the sender
        // is not a DataGrid, it is just "_GridRow".
        __AutomationToolHelper.DataGridRowsSetAutomation($"{dataGrid?.Name}_GridRow",
            dataGridRowsPresenter);

        // This restores the remembered sort. It requires Processes to have been set before Loaded,
        // because otherwise __DataGridCollection is null.
        if (SortBy is not null)
            __DataGridCollection!.SortDescriptions.Add(SortBy);
    }

    /// <summary>
    /// Represents the event handler for when the data grid is sorting.
    /// </summary>
    private void OnSortingDataGrid(object? sender, DataGridColumnEventArgs e)
    {
        var sortPropertyPath = DesktopAppHelper.GetSortPropertyPath(e.Column);
        if (string.IsNullOrEmpty(sortPropertyPath))
            return;

        var sortDescription =
            DesktopAppHelper.GetSortDescriptionByColumn(__DataGridCollection!.SortDescriptions, e.Column);

        if (sortDescription is null)
        {
            sortDescription = DataGridSortDescription.FromPath(sortPropertyPath);
            // "Type" matches the Task column's SortMemberPath. That column sorts task kinds with
            // ProcessTypeComparer instead of by string order.
            if (sortPropertyPath == "Type")
            {
                sortDescription =
                    DataGridSortDescription.FromPath(sortPropertyPath, comparer: ProcessTypeComparer);
            }

            // A description is added only when the column has none yet, so repeated header clicks
            // reuse the existing entry.
            __DataGridCollection.SortDescriptions.Add(sortDescription);
        }

        // The result is stored in SortBy so the order can be re-applied on a later load.
        SortBy = sortDescription.SwitchSortDirection();
    }
}
