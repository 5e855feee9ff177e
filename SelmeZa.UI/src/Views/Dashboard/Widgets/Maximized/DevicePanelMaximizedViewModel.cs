/*
 * Shows devices in a maximized data grid and opens the drive page when a row becomes current. When
 * the view is navigated to, the injected wrapper loads the DeviceInfos collection, a
 * DataGridCollectionView is built over it and SubscribeToPropertyChanged is called. When the view
 * is left, the wrapper is disposed and the collection is cleared and released.
 */
using Avalonia.Collections;
using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.Common;
using SelmeZa.UI.Views.Dashboard.Widgets.Wrappers;
using SelmeZa.UI.ApplicationStates;
using SelmeZa.UI.ApplicationNavigation;
using SelmeZa.UI.Helpers;
using SelmeZa.UI.Models;
using SelmeZa.UI.Services;
using System.Collections.ObjectModel;
using SelmeZa.UI.Utils;
using System;

namespace SelmeZa.UI.Views.Dashboard.Widgets.Maximized;

public partial class DevicePanelMaximizedViewModel : PanelMaximizedBaseViewModel
{
    #region Fields
    private readonly DeviceWidgetWrapper __DeviceWidgetWrapper;
    [ObservableProperty]
    private ObservableCollection<ExtendedDeviceInfo> __DeviceInfos = [];
    #endregion


    #region Constructor(s)
    public DevicePanelMaximizedViewModel(UIHelper uiHelper, AutomationToolHelper automationToolHelper, DeviceWidgetWrapper deviceWidgetWrapper, DashboardWidgetStateService dashboardWidgetStateService) : base(uiHelper, automationToolHelper, dashboardWidgetStateService)
    {
        __DeviceWidgetWrapper = deviceWidgetWrapper;
    }
    #endregion



    #region Properties
    protected override DashboardWidgetState DashboardWidgetState => DashboardWidgetState.DevicePanelMaximized;
    /// <summary>
    /// The default condition returns true for any string.
    /// </summary>
    protected override Func<string, bool> DefaultSortCondition => _ => true;
    #endregion



    #region Public method(s)
    public override void OnNavigated(object? navigationModel = null)
    {
        base.OnNavigated(navigationModel);
        UpdateDevices();
    }

    public override void OnNavigatedFrom()
    {
        base.OnNavigatedFrom();
        __DeviceWidgetWrapper.Dispose();
        // Clearing before the reference is dropped raises a reset, so any view still bound to the
        // collection sees it empty.
        DeviceInfos.Clear();
        DeviceInfos = null!;
    }
    #endregion



    #region Private method(s)
    private void UpdateDevices()
    {
        __DeviceWidgetWrapper.LoadWrapper(DeviceInfos);
        // The grid view wraps the same collection instance the wrapper loaded, so it reflects
        // later changes made to it.
        DataGridCollection = new DataGridCollectionView(DeviceInfos);
        SubscribeToPropertyChanged();
    }
    #endregion

    protected override void OnDataGridCurrentItemChanged()
    {
        base.OnDataGridCurrentItemChanged();

        // Only an ExtendedDeviceInfo current item leads to navigation. A null current item, as
        // when the selection is cleared, does nothing.
        if (DataGridCollection.CurrentItem is ExtendedDeviceInfo deviceInfo)
        {
            __NavigationService.Navigate(ApplicationView.DrivePage, new DrivePageNavigationModel
            {
                ExtendedDeviceInfo = deviceInfo
            });
        }
    }
}
