using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelmeZa.UI.ApplicationNavigation;
using SelmeZa.UI.ApplicationStates;
using SelmeZa.UI.Comparers;
using SelmeZa.UI.Helpers;
using SelmeZa.UI.Services;
using System.ComponentModel;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views.Dashboard.Widgets.Maximized
{
    /// <summary>
    /// Base class for maximized dashboard panels providing sortable, paginated DataGrid functionality.
    /// Manages row height calculation, pagination, sorting, state persistence, and user interactions.
    /// Derived classes must implement DashboardWidgetState and DefaultSortCondition.
    /// </summary>
    public abstract partial class PanelMaximizedBaseViewModel : NavigationBase
    {
        #region Constants
        /// <summary>Default DataGrid row height in pixels (30px)</summary>
        private const double DEFAULT_ROW_HEIGHT = 30;
        #endregion

        #region Services
        /// <summary>Service for UI operations like find visual children</summary>
        private readonly UIHelper __UIHelper;
        
        /// <summary>Service for automation uses</summary>
        private readonly AutomationToolHelper __AutomationToolHelper;
        
        /// <summary>Service for persisting and resolving dashboard widget state</summary>
        private readonly DashboardWidgetStateService __DashboardWidgetStateService;
        #endregion

        #region Fields
        /// <summary>Indicates if pagination is currently applying to prevent recursive updates</summary>
        private bool __IsPaginationApplying;
        
        /// <summary>Provides access to DataGridRow instances through custom virtualization panel</summary>
        private DataGridRowsPresenter? __RowsPresenter;
        
        /// <summary>Calculated height of each DataGrid row in pixels</summary>
        private double __RowHeight;
        #endregion

        #region Observable Properties
        /// <summary>Total number of pages available in the DataGrid based on current data and page size</summary>
        [ObservableProperty]
        private int __PageCount;
        
        /// <summary>Currently selected page number for navigation (1-based indexing for UI display)</summary>
        [ObservableProperty]
        private int __SelectedPage;
        
        /// <summary>Number of rows displayed per page, calculated dynamically based on DataGrid height</summary>
        [ObservableProperty]
        private int __PageSize;
        
        /// <summary>Current sort description containing the active column sort and direction</summary>
        [ObservableProperty]
        private DataGridSortDescription? __SortBy;
        
        /// <summary>The DataGridCollectionView providing sorted and paginated data access</summary>
        [ObservableProperty]
        private DataGridCollectionView __DataGridCollection;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the required DashboardWidgetState for this panel instance.
        /// This state determines how widget data is persisted between runs.
        /// </summary>
        protected abstract DashboardWidgetState DashboardWidgetState { get; }
        
        /// <summary>Gets the default sort condition function that determines which columns should default to ascending order instead of descending</summary>
        protected abstract Func<string, bool> DefaultSortCondition { get; }
        
        /// <summary>
        /// Gets the custom comparer used for sorting process type column.
        /// This comparer handles proper sorting of different transport types and their configurations.
        /// </summary>
        private ProcessTypeComparer ProcessTypeComparer { get; } = new();
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="PanelMaximizedBaseViewModel"/> class.
        /// </summary>
        /// <param name="uiHelper">Service for UI operations like visual tree traversal</param>
        /// <param name="automationToolHelper">Service for automation operations</param>
        /// <param name="dashboardWidgetStateService">Service for persisting and resolving dashboard widget state</param>
        protected PanelMaximizedBaseViewModel(UIHelper uiHelper, AutomationToolHelper automationToolHelper, DashboardWidgetStateService dashboardWidgetStateService)
        {
            __UIHelper = uiHelper;
            __AutomationToolHelper = automationToolHelper;
            __DashboardWidgetStateService = dashboardWidgetStateService;
        }
        #endregion

        #region Commands
        /// <summary>
        /// Handles the icon click command to navigate back to the dashboard view.
        /// </summary>
        [RelayCommand]
        private void IconClick()
        { 
            // Returns to the dashboard. OnNavigatedFrom then saves the page and sort for the next
            // visit.
            __NavigationService.Navigate(ApplicationView.Dashboard);
        }
        
        /// <summary>
        /// Retrieves the DataGridRowsPresenter from the specified DataGrid element.
        /// The RowsPresenter provides access to individual DataGridRow instances.
        /// </summary>
        /// <param name="dataGrid">The DataGrid element to search within its visual tree</param>
        private void GetRowPresenter(DataGrid dataGrid)
        {
            if (dataGrid is null)
            {
                __Logger!.LogWarning("Expected DataGrid element to get RowsPresenter");

                return;
            }
         
            // The presenter is cached and searched for only once per visit.
            if (__RowsPresenter is null)
            {
                __RowsPresenter = __UIHelper.FindDataGridRowsPresenter(dataGrid);
            }

            if (__RowsPresenter is not null)
            {
                // Rows get automation identifiers prefixed with the grid's Name, for example
                // "Orders_GridRow" for a grid named Orders.
                __AutomationToolHelper.DataGridRowsSetAutomation($"{dataGrid.Name}_GridRow", __RowsPresenter);

                // The row height is remeasured each time a presenter is obtained.
                CalculateRowHeightAndUpdatePagination();
            }
        }

        /// <summary>
        /// Calculates the height of DataGrid rows and updates pagination accordingly.
        /// Measures the first row's desired size or uses a default height if no rows are available.
        /// </summary>
        protected void CalculateRowHeightAndUpdatePagination()
        {
            if (__RowsPresenter is null)
            {
                __Logger!.LogError("RowsPresenter wasn't identified");

                return;
            }

            var firstDataGridRow = __RowsPresenter.GetVisualChildren().FirstOrDefault() as DataGridRow;
            // Falls back to 30px when no row has been realized yet, so page size can still be
            // computed on an empty or not yet laid out grid.
            __RowHeight = firstDataGridRow?.DesiredSize.Height ?? DEFAULT_ROW_HEIGHT;            

            // UpdatePagination must run before ResolveSorting so the page size and page count
            // exist before the saved page is moved to. Nothing happens until a derived class
            // assigns DataGridCollection.
            if (DataGridCollection is not null)
            {
                UpdatePagination();

                ResolveSorting();
            }
        }

        /// <summary>
        /// Handles the sorting changed command when a user clicks a column header to sort.
        /// Manages sort direction toggling, comparer selection, and state updates.
        /// </summary>
        /// <param name="dataGridColumnEventArgs">Event arguments containing the column being sorted</param>
        [RelayCommand]
        private void SortingChanged(DataGridColumnEventArgs? dataGridColumnEventArgs)
        {
            if (dataGridColumnEventArgs is null)
            {
                return;
            }

            var sortPropertyPath = DesktopAppHelper.GetSortPropertyPath(dataGridColumnEventArgs.Column);
            // Columns without a sort path are ignored and the event is not marked handled.
            if (string.IsNullOrEmpty(sortPropertyPath))
            {
                return;
            }
            if (!IsSortEnabled(sortPropertyPath))
            {
                dataGridColumnEventArgs.Handled = true;

                return;
            }

            var sortDescription = DesktopAppHelper.GetSortDescriptionByColumn(DataGridCollection.SortDescriptions, dataGridColumnEventArgs.Column);
            // A column's own CustomSortComparer takes precedence; ProcessTypeComparer is only the
            // fallback.
            var comparer = dataGridColumnEventArgs.Column.CustomSortComparer ?? ProcessTypeComparer;
            if (sortDescription is null)
            {
                // A description is created only when the clicked column has none yet. The comparer
                // is attached only when DefaultSortCondition returns true for the path; otherwise
                // the description has no comparer.
                sortDescription = DefaultSortCondition(sortPropertyPath) ?
                    DataGridSortDescription.FromPath(sortPropertyPath, ListSortDirection.Ascending, comparer) :
                    DataGridSortDescription.FromPath(sortPropertyPath, ListSortDirection.Ascending);

                try
                {
                    // Clearing first keeps a single active sort column, so the saved SortBy
                    // describes the whole ordering.
                    __DataGridCollection.SortDescriptions.Clear();
                    __DataGridCollection.SortDescriptions.Add(sortDescription);
                }
                catch {}
            }

            // SortBy receives the result of SwitchSortDirection on the column's description, and
            // OnNavigatedFrom saves it, so the restored sort is this switched description rather
            // than the one held in SortDescriptions.
            SortBy = sortDescription.SwitchSortDirection();
            UpdateSelectedPage();
        }

        /// <summary>
        /// Virtual method for handling selection changed events from DataGrid.
        /// Derived classes can override this to implement custom selection behavior.
        /// </summary>
        /// <param name="selectionChangedEventArgs">Event arguments containing selection change information</param>
        [RelayCommand]
        protected virtual void SelectedChanged(SelectionChangedEventArgs? selectionChangedEventArgs) { }

        /// <summary>
        /// Handles DataGrid size changed events to update page size and pagination.
        /// Recalculates the number of visible rows when the DataGrid is resized.
        /// </summary>
        /// <param name="e">Event arguments containing the size change information</param>
        [RelayCommand]
        private void DataGridSizeChanged(SizeChangedEventArgs? e)
        {
            if (e is not null)
            {
                var dataGrid = e.Source as DataGrid;
                if (dataGrid is not null)
                {
                    if (__RowsPresenter is null)
                    {
                        // The presenter is looked up lazily on the first resize because it only
                        // exists once the grid is in the visual tree.
                        GetRowPresenter(dataGrid);

                        if (__RowsPresenter is null)
                        {
                            __Logger!.LogWarning("Could not find RowsPresenter during size change");
                            // Handled is set on every path so the size change is consumed here.
                            e.Handled = true;
                            return;
                        }
                    }
                    
                    // Skips the division until a row height has been measured.
                    if (__RowHeight > 0)
                    {
                        // This is the same formula UpdatePagination uses, for example 310px / 30px
                        // = 10 rows. Here it only decides whether to recompute; UpdatePagination
                        // calculates and stores the value itself. A result of 0 (presenter shorter
                        // than one row) leaves pagination unchanged.
                        int newPageSize = (int)(__RowsPresenter.Bounds.Height / __RowHeight);
                        if (newPageSize != PageSize && newPageSize > 0)
                        {
                            __Logger!.LogDebug($"DataGrid page size changed from {PageSize} to {newPageSize}");
                            UpdatePagination();
                        }
                    }
                }
            }

            if (e is not null)
            {
                e.Handled = true;
            }
        }
        #endregion

        #region Commands for Pagination
        /// <summary>
        /// Moves to the next page of data and updates the selected page indicator.
        /// </summary>
        [RelayCommand]
        private void NextPage()
        {
            DataGridCollection.MoveToNextPage();
            // SelectedPage is read back from PageIndex, so a move past the last page leaves it
            // showing the page the collection actually stayed on.
            UpdateSelectedPage();
        }

        /// <summary>
        /// Moves to the previous page of data and updates the selected page indicator.
        /// </summary>
        [RelayCommand]
        private void PreviousPage()
        {
            DataGridCollection.MoveToPreviousPage();
            UpdateSelectedPage();
        }

        /// <summary>
        /// Moves to a specific page number.
        /// </summary>
        /// <param name="pageNumberString">The 1-based page number to navigate to</param>
        [RelayCommand]
        private void MoveToNumberPage(int pageNumberString)
        {
            if (pageNumberString > 0)
            {
                // The page number is 1-based, so page 3 maps to index 2. Zero and negative values
                // are ignored.
                DataGridCollection.MoveToPage(pageNumberString - 1);
                UpdateSelectedPage();
            }
        }
        #endregion

        #region NavigationBase Implementation
        /// <summary>
        /// Called when navigation away from this view occurs.
        /// Unsubscribes from events, saves the current state and clears the rows presenter reference.
        /// </summary>
        public override void OnNavigatedFrom()
        {
            base.OnNavigatedFrom();

            // Detaches the handlers so a collection that outlives this view no longer calls into
            // it.
            UnsubscribeFromPropertyChanged();

            // The state is saved after unsubscribing, so later collection events cannot change
            // SelectedPage or SortBy before it is stored.
            __DashboardWidgetStateService.Save(DashboardWidgetState, new DashboardPanelMaximizedState(SelectedPage, SortBy));

            // Clearing the cache makes the next visit search the new visual tree instead of
            // reusing a presenter from the previous view.
            __RowsPresenter = null;
        }
        #endregion

        #region Pagination
        /// <summary>
        /// Updates the selected page property based on the current page index.
        /// </summary>
        private void UpdateSelectedPage()
        {
            // PageIndex is 0-based and SelectedPage is 1-based, so index 0 is shown as page 1.
            SelectedPage = DataGridCollection.PageIndex + 1;
        }   

        /// <summary>
        /// Updates pagination settings based on current DataGrid height and row count.
        /// Recalculates page size, page count, and resets selection state.
        /// </summary>
        protected void UpdatePagination()
        {
            try
            {
                if (__RowsPresenter is not null && DataGridCollection is not null)
                {
                    // While the page size changes, the collection may raise CurrentChanged. The
                    // flag makes DataGridCollectionCurrentChanged ignore those events, so derived
                    // handlers do not react to them.
                    __IsPaginationApplying = true;

                    // Truncates toward zero, so a partly visible row does not count. For example,
                    // 295px / 30px gives 9.
                    var newPageSize = (int)(__RowsPresenter.Bounds.Height / __RowHeight);

                    PageSize = newPageSize;
                    DataGridCollection.PageSize = newPageSize;
                    // Rounds up so a partial last page counts, for example 25 items with page size
                    // 10 gives 3 pages. Math.Max keeps a page size of 0 from dividing by zero.
                    PageCount = (int)Math.Ceiling((double)DataGridCollection.ItemCount / Math.Max(1, PageSize));
                }
            }
            finally
            {
                // The flag is cleared in finally so an exception cannot leave current-item
                // handling switched off. Selection is reset after the flag is cleared.
                __IsPaginationApplying = false;

                if (DataGridCollection is not null)
                {
                    ResetAutoSelection();
                }
            }
        }

        /// <summary>
        /// Resolves and applies saved sorting state from the state service.
        /// Restores both the active sort description and the current page position.
        /// </summary>
        protected void ResolveSorting()
        {
            var state = __DashboardWidgetStateService.Resolve(DashboardWidgetState);
            // With no saved state, the collection keeps its current sort and stays on its current
            // page.
            if (state != null)
            {
                SortBy = state.SortBy;
                if (SortBy is not null)
                {
                    // Selection is cleared before the saved sort is added, so re-sorting does not
                    // keep a current item.
                    ResetAutoSelection();
                    // Adds to SortDescriptions without clearing, so any existing descriptions stay
                    // in place.
                    DataGridCollection.SortDescriptions.Add(SortBy);
                }

                SelectedPage = state.SelectedPage;
                // The saved page is 1-based and is converted back to an index.
                DataGridCollection.MoveToPage(SelectedPage - 1);
            }
        }

        /// <summary>
        /// Resets the automatic selection to no current item and updates visual state.
        /// </summary>
        private void ResetAutoSelection()
        {
            // Position -1 leaves no current item, so no row is selected after paging or resizing.
            // This also refreshes SelectedPage.
            DataGridCollection.MoveCurrentToPosition(-1);
            UpdateSelectedPage();
        }

        /// <summary>
        /// Subscribes to property changed events from the DataGrid collection and current object.
        /// Virtual method that derived classes can override to subscribe to additional events.
        /// </summary>
        protected virtual void SubscribeToPropertyChanged()
        {
            DataGridCollection.CurrentChanged += DataGridCollectionCurrentChanged;
            // PageChanged resets selection so each new page starts with no current item.
            DataGridCollection.PageChanged += DataGridCollectionPageChanged;
            DataGridCollection.CollectionChanged += DataGridCollectionCollectionChanged;
        }

        /// <summary>
        /// Recounts the pages when items are added or removed after the pagination was computed.
        /// </summary>
        private void DataGridCollectionCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (__RowsPresenter is not null && DataGridCollection is not null)
            {
                PageCount = (int)Math.Ceiling((double)DataGridCollection.ItemCount / Math.Max(1, PageSize));
            }
        }

        /// <summary>
        /// Handles page changed events by resetting automatic selection.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">Event arguments</param>
        private void DataGridCollectionPageChanged(object? sender, EventArgs e)
        {
            ResetAutoSelection();
        }

        /// <summary>
        /// Handles current item changed events from the DataGrid collection.
        /// Applies pagination stage-checking to prevent recursive updates.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">Event arguments</param>
        private void DataGridCollectionCurrentChanged(object? sender, EventArgs e)
        {
            // Before applying pagination is located in stage checking if pagination works for prevent loops...
            if (__IsPaginationApplying)
            {
                // Changes raised during UpdatePagination are not passed on to
                // OnDataGridCurrentItemChanged.
                return;
            }

            OnDataGridCurrentItemChanged();
        }

        /// <summary>
        /// Virtual method for handling when the current selected item changes in the DataGrid.
        /// Derived classes can override this to implement custom behavior for item selection changes.
        /// </summary>
        protected virtual void OnDataGridCurrentItemChanged() { }

        /// <summary>
        /// Unsubscribes from property changed events and clears relation between class from PanelMaximizedBaseViewModel.
        /// </summary>
        protected virtual void UnsubscribeFromPropertyChanged()
        {         
            // Subscription may never have happened if no collection was assigned.
            if (DataGridCollection is not null)
            {
                DataGridCollection.CurrentChanged -= DataGridCollectionCurrentChanged;
                DataGridCollection.PageChanged -= DataGridCollectionPageChanged;
                DataGridCollection.CollectionChanged -= DataGridCollectionCollectionChanged;
            }
        }

        /// <summary>
        /// Determines if sorting is enabled for a specific property path.
        /// Virtual method that can be overridden by derived classes.
        /// </summary>
        /// <param name="propertyPath">The property path to check</param>
        /// <returns>True if sorting is enabled for the property, false otherwise</returns>
        protected virtual bool IsSortEnabled(string propertyPath)
        {
            return true;
        }
        #endregion
    }
}
