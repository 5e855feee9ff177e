/*
 * Backs the dashboard's device panel, whose command opens the maximized drives view. The injected
 * DeviceWidgetWrapper tracks devices and fills the ExtendedDeviceInfos collection that this view
 * model exposes for binding. Load hands that collection to the wrapper, and Dispose tears down the
 * wrapper and then empties the collection.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Hosting;
using SelmeZa.UI.ApplicationNavigation;
using SelmeZa.UI.Controls;
using SelmeZa.UI.Utils;
using SelmeZa.UI.Views.Base;
using SelmeZa.UI.Views.Dashboard.Widgets.Wrappers;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Domain.Entities;

namespace SelmeZa.UI.Views.Dashboard.Widgets
{
    public partial class DeviceWidgetViewModel : NavigationBase
    {
        [ObservableProperty]
        private DeviceWidgetWrapper __DeviceWidgetWrapper;
        [ObservableProperty]
        private bool __IsDevicePanelMaximizedVisible;
        [ObservableProperty]
        private ObservableCollection<ExtendedDeviceInfo> __ExtendedDeviceInfos = new();

        public DeviceWidgetViewModel(DeviceWidgetWrapper deviceWidgetWrapper)
        {
            __DeviceWidgetWrapper = deviceWidgetWrapper;
        }

        [RelayCommand]
        private void NavigateToMaximizedDrives()
        {
            __NavigationService.Navigate(ApplicationView.DashboardMaximizedDrives);
        }


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            __DeviceWidgetWrapper.Dispose();

            if (ExtendedDeviceInfos != null)
            {
                ExtendedDeviceInfos.Clear();
                // Writing the field rather than the generated property raises no change
                // notification. The wrapper has already cleared this same instance, which Load
                // gave to it.
                __ExtendedDeviceInfos = null;
            }
        }

        public void Load()
        {
            DeviceWidgetWrapper.LoadWrapper(ExtendedDeviceInfos);
        }
    }
}
