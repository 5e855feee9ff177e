/*
 * Shows a collection of done processes in a paged DataGrid whose page size follows the grid's
 * visible height. Assigning Processes wraps the collection in a DataGridCollectionView that feeds
 * the grid. Once the grid loads, the page size is taken from the rows area height divided by a
 * measured row height, and any SortBy and SelectedPage values already set are reapplied. Sorting,
 * resizing and the pager buttons all act on that shared view and then write the 1-based current
 * page back to SelectedPage. Event hookups are released when the control leaves the visual tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using SelmeZa.Common;
using SelmeZa.Common.Properties;
using SelmeZa.UI.Comparers;
using SelmeZa.UI.Controls;
using SelmeZa.UI.Helpers;
using SelmeZa.UI.Models.Dashboard;
using SelmeZa.UI.Services;

namespace SelmeZa.UI.Views.Dashboard;

public partial class DonePanelMaximized : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Row height used when the grid has no realized row to measure at load time.
    /// </summary>
    private const double DEFAULT_ROW_HEIGHT = 30;

    public static readonly StyledProperty<ObservableCollection<DoneProcessViewModel>> ProcessesProperty =
        AvaloniaProperty.Register<DonePanelMaximized, ObservableCollection<DoneProcessViewModel>>(
            nameof(Processes));

    public static readonly StyledProperty<DoneProcessViewModel> SelectedItemProperty =
        AvaloniaProperty.Register<DonePanelMaximized, DoneProcessViewModel>(nameof(SelectedItem));

    public static readonly StyledProperty<int> SelectedPageProperty =
        AvaloniaProperty.Register<DonePanelMaximized, int>(nameof(SelectedPage));

    public static readonly StyledProperty<DataGridSortDescription> SortByProperty =
        AvaloniaProperty.Register<DonePanelMaximized, DataGridSortDescription>(nameof(SortBy));

    /// <summary>
    /// Shared comparer applied only when sorting the "Type" column.
    /// </summary>
    private static ProcessTypeComparer ProcessTypeComparer { get; } = new();

    /// <summary>
    /// Subscriptions disposed together in OnDetachedFromVisualTree.
    /// </summary>
    private readonly List<IDisposable> __ItemsDisposable = new();
    private readonly UIHelper __UIHelper;
    private readonly AutomationToolHelper __AutomationToolHelper;
    private DataGridCollectionView? __DataGridCollection;
    private int __PageCount;
    private int __PageSize;
    private DataGridRowsPresenter? __RowsPresenter;
    private double __RowHeight;
    public string EmptyStateMessage { get; } = StringConstants.Done_Widget_EmptyState;
    public event PropertyChangedEventHandler? PropertyChanged;

    public DonePanelMaximized()
    {
        InitializeComponent();

        // ProcessesProperty.Changed reports changes from every DonePanelMaximized instance, which
        // is why InitializeTable first checks that the sender is this control.
        __ItemsDisposable.Add(ProcessesProperty.Changed.Subscribe(InitializeTable));

        __UIHelper = ApplicationServiceLocator.GetService<UIHelper>();
        __AutomationToolHelper = ApplicationServiceLocator.GetService<AutomationToolHelper>();
    }

    private void InitializeTable(AvaloniaPropertyChangedEventArgs<ObservableCollection<DoneProcessViewModel>> obj)
    {
        if (!ReferenceEquals(obj.Sender, this)) return;
        if (obj.NewValue.Value == null) return;

        __DataGridCollection = new DataGridCollectionView(obj.NewValue.Value);
        __DataGridCollection.PageChanged += OnPageChanged;
        MaximizedDoneMainDataGrid.ItemsSource = __DataGridCollection;

        // The pager is shown or hidden when a new collection is assigned and whenever its items change.
        Pagination1.IsVisible = !__DataGridCollection.IsEmpty;
        // Capturing the view lets this handler ignore changes once a newer collection has replaced
        // it in __DataGridCollection.
        var view = __DataGridCollection;
        view.CollectionChanged += (_, _) =>
        {
            if (view != __DataGridCollection) return;
            Pagination1.IsVisible = !view.IsEmpty;
            // Math.Max keeps the divisor at least 1 while the page size is still 0 before layout;
            // for example 45 items with a page size of 10 gives ceil(4.5) = 5 pages.
            PageCount = (int)Math.Ceiling(view.ItemCount / ((double)Math.Max(1, __PageSize)));
        };
    }

    #region DataGrid
    private void DataGrid_OnSorting(object sender, DataGridColumnEventArgs e)
    {
        var sortPropertyPath = e.Column.GetSortPropertyPath();
        if (string.IsNullOrEmpty(sortPropertyPath)) return;

        // A column with no existing sort gets an ascending description added to the view first. In
        // both cases SortBy is then set from SwitchSortDirection on that description, and
        // SelectedPage is refreshed from the view's page index.
        var sortDescription =
            DesktopAppHelper.GetSortDescriptionByColumn(__DataGridCollection!.SortDescriptions, e.Column);
        if (sortDescription is null)
        {
            sortDescription =
                DataGridSortDescription.FromPath(sortPropertyPath, ListSortDirection.Ascending);
            // The "Type" column is ordered by ProcessTypeComparer rather than by the default
            // ordering.
            if (sortPropertyPath == "Type")
                sortDescription =
                    DataGridSortDescription.FromPath(sortPropertyPath,
                        ListSortDirection.Ascending,
                        ProcessTypeComparer);

            __DataGridCollection.SortDescriptions.Add(sortDescription);
        }

        SortBy = sortDescription.SwitchSortDirection();
        UpdateSelectedPage();
    }

    private void ResetAutoSelection()
    {
        //avoid auto select first element in data grid when changing page
        __DataGridCollection!.MoveCurrentToPosition(-1);
    }

    private void DataGrid_OnSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        if (__RowsPresenter is null) return;

        // Pagination is rebuilt only when the number of whole rows that fit has changed; for
        // example a 300-high area with 30-high rows fits 10, so nothing happens while the page
        // size is already 10.
        if ((int)(__RowsPresenter.Bounds.Height / __RowHeight) != __PageSize)
            UpdatePagination();

        e.Handled = true;
    }

    private void DataGrid_OnLoaded(object? sender, RoutedEventArgs e)
    {
        var dataGrid = sender as DataGrid;
        __RowsPresenter = __UIHelper.FindDataGridRowsPresenter(MaximizedDoneMainDataGrid);

        __AutomationToolHelper.DataGridRowsSetAutomation(dataGrid?.Name + "_GridRow", __RowsPresenter);

        var firstRow = __RowsPresenter!.GetVisualChildren().FirstOrDefault() as DataGridRow;
        // The first realized row sets the height of every row used in the page-size maths, with 30
        // as the fallback.
        __RowHeight = firstRow?.DesiredSize.Height ?? DEFAULT_ROW_HEIGHT;

        // Pagination is set up before the stored sort and page are restored, so MoveToPage works
        // with the real page size; SelectedPage is 1-based, so it is reduced by one for the
        // 0-based view.
        UpdatePagination();

        if (SortBy != null) __DataGridCollection!.SortDescriptions.Add(SortBy);

        if (SelectedPage > 0) __DataGridCollection!.MoveToPage(SelectedPage - 1);

        UpdateSelectedPage();
    }

    private void UpdatePagination()
    {
        // Page size is the number of whole rows that fit, truncated; for example 250 / 30 = 8.33
        // gives 8.
        __PageSize = (int)(__RowsPresenter!.Bounds.Height / __RowHeight);
        __DataGridCollection!.PageSize = __PageSize;
        PageCount = (int)Math.Ceiling(__DataGridCollection.ItemCount / ((double)Math.Max(1, __PageSize)));
    }
    #endregion


    public ObservableCollection<DoneProcessViewModel> Processes
    {
        get => GetValue(ProcessesProperty);
        set => SetValue(ProcessesProperty, value);
    }

    public DoneProcessViewModel SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    /// <summary>
    /// A plain CLR property rather than a styled one, so its setter raises PropertyChanged itself
    /// to update bindings.
    /// </summary>
    public int PageCount
    {
        get => __PageCount;
        private set
        {
            __PageCount = value;
            OnPropertyChanged();
        }
    }

    public int SelectedPage
    {
        get => GetValue(SelectedPageProperty);
        set => SetValue(SelectedPageProperty, value);
    }


    public DataGridSortDescription SortBy
    {
        get => GetValue(SortByProperty);
        set => SetValue(SortByProperty, value);
    }

    #region Pagination
    /// <summary>
    /// Every page change clears the view's current item, so the grid does not preselect a row on
    /// the new page.
    /// </summary>
    private void OnPageChanged(object? sender, EventArgs e)
    {
        ResetAutoSelection();
    }
    
    private void UpdateSelectedPage()
    {
        // The view's PageIndex starts at 0, while SelectedPage starts at 1.
        SelectedPage = __DataGridCollection!.PageIndex + 1;
    }

    private void Pagination_OnNextClick(object? sender, RoutedEventArgs e)
    {
        __DataGridCollection!.MoveToNextPage();
        UpdateSelectedPage();
    }

    private void Pagination_OnPreviousClick(object? sender, RoutedEventArgs e)
    {
        __DataGridCollection!.MoveToPreviousPage();
        UpdateSelectedPage();
    }

    private void Pagination_OnPageNumberClick(object? sender, ParameterizedRoutedEventArgs<int> e)
    {
        // The pager passes a 1-based page number.
        __DataGridCollection!.MoveToPage(e.Parameter - 1);
        UpdateSelectedPage();
    }
    #endregion

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);

        // Unhooks the page handler and disposes the Processes change subscription, so this
        // instance stops receiving property-change notifications.
        __DataGridCollection!.PageChanged -= OnPageChanged;
        __ItemsDisposable.ForEach(i => i.Dispose());
    }
}
