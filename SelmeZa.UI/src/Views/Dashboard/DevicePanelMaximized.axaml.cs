/*
 * A user control that lists devices in a data grid and opens the drive page for the device whose
 * row or cell is clicked. Setting Items triggers a property-changed handler that wraps the
 * collection in a collection view, binds it to the grid and registers the pointer-release
 * handlers. Every subscription goes into one list, and the whole list is disposed when the control
 * leaves the visual tree. When the grid loads, its rows get automation identifiers built from the
 * grid's name.
 */
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using SelmeZa.Common;
using SelmeZa.Common.Properties;
using SelmeZa.UI.ApplicationNavigation;
using SelmeZa.UI.Helpers;
using SelmeZa.UI.Models;
using SelmeZa.UI.Services;
using SelmeZa.UI.Utils;

namespace SelmeZa.UI.Views.Dashboard;

public partial class DevicePanelMaximized : UserControl
{
    public static readonly StyledProperty<ObservableCollection<ExtendedDeviceInfo>> ItemsProperty =
        AvaloniaProperty.Register<DevicePanelMaximized, ObservableCollection<ExtendedDeviceInfo>>(nameof(Items));

    private readonly List<IDisposable> _itemsDisposable = [];

    private readonly NavigationService _navigationService =
        ApplicationServiceLocator.GetService<NavigationService>();

    private readonly AutomationToolHelper _automationToolHelper;

    private readonly UIHelper _uiHelper;

    public DevicePanelMaximized()
    {
        InitializeComponent();
        _itemsDisposable.Add(ItemsProperty.Changed.Subscribe(InitializeTable));
        _uiHelper = ApplicationServiceLocator.GetService<UIHelper>();
        _automationToolHelper = ApplicationServiceLocator.GetService<AutomationToolHelper>();
    }

    private DataGridCollectionView? DataGridCollection { get; set; }

    public ObservableCollection<ExtendedDeviceInfo> Items
    {
        get => GetValue(ItemsProperty);
        set => SetValue(ItemsProperty, value);
    }

    public string EmptyStateMessage { get; } = StringConstants.Device_Widget_EmptyState;

    private void InitializeTable(AvaloniaPropertyChangedEventArgs<ObservableCollection<ExtendedDeviceInfo>> obj)
    {
        // The Changed observable is shared by every instance of this control, so changes raised on
        // other instances are ignored here.
        if (!ReferenceEquals(obj.Sender, this)) return;
        if (obj.NewValue.Value == null) return;

        DataGridCollection = new DataGridCollectionView(obj.NewValue.Value);
        // Position -1 leaves no current item when the grid first shows the view.
        DataGridCollection.MoveCurrentToPosition(-1);
        MaximizedDevicesMainDataGrid.ItemsSource = DataGridCollection;

        // Class handlers fire for every row and cell of these types, not only this grid's, so
        // HandleRowClick filters by DataContext.
        _itemsDisposable.Add(
            InputElement.PointerReleasedEvent.AddClassHandler<DataGridRow>(HandleRowClick));
        _itemsDisposable.Add(
            InputElement.PointerReleasedEvent.AddClassHandler<DataGridCell>(HandleRowClick));
    }

    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);
        Helper.DisposeAll(_itemsDisposable);
    }

    private void HandleRowClick(object? sender, PointerReleasedEventArgs args)
    {
        if (sender is not Control { DataContext: ExtendedDeviceInfo device }) return;
        // Marking the release handled stops a cell's bubbling event from reaching the row handler
        // and navigating twice.
        args.Handled = true;

        _navigationService.Navigate(ApplicationView.DrivePage, new DrivePageNavigationModel
        {
            ExtendedDeviceInfo = device
        });
    }

    private void MaximizedDevicesMainDataGrid_OnLoaded(object? sender, RoutedEventArgs e)
    {
        var dataGrid = sender as DataGrid;
        var dataGridHeadersPresenter =
            _uiHelper.FindDataGridRowsPresenter(MaximizedDevicesMainDataGrid) as DataGridRowsPresenter;
        // A grid named "Grid" gives the prefix "Grid_GridRow"; if the sender is not a DataGrid,
        // the prefix is just "_GridRow".
        _automationToolHelper.DataGridRowsSetAutomation($"{dataGrid?.Name}_GridRow",
            dataGridHeadersPresenter);
    }
}
