/*
 * Extends the device list so a second, caller-supplied collection of ExtendedDeviceInfo stays in
 * step with the base device set. Added devices are inserted at the index the base holds for them,
 * removed ones are dropped in a posted callback, and disposal clears the shared collection.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Domain.Entities;
using SelmeZa.UI.Controls;
using SelmeZa.UI.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SelmeZa.UI.Views.Dashboard.Widgets.Wrappers
{
    public class DeviceWidgetWrapper : DeviceListViewModel
    {
        private ObservableCollection<ExtendedDeviceInfo> __ExtendedDeviceInfos = new();

        public DeviceWidgetWrapper(IProcessesRepository processesRepository) : base(processesRepository)
        {
        }

        public void LoadWrapper(ObservableCollection<ExtendedDeviceInfo> extendedDeviceInfos)
        {
            // Assigned before Load so that any device callbacks raised during loading write into
            // the caller's collection, not the initial empty one.
            __ExtendedDeviceInfos = extendedDeviceInfos;
            Load();
        }

        protected override void OnDevicesAdded(IEnumerable<DeviceInfo> addedDevices)
        {
            // Materialized once so that the base handler and AddExtendedDeviceInfos share a single
            // enumeration.
            var removedDevicesAsArray = addedDevices as DeviceInfo[] ?? addedDevices.ToArray();
            base.OnDevicesAdded(removedDevicesAsArray);
            AddExtendedDeviceInfos(removedDevicesAsArray, AddExtendedDeviceInfo);
        }

        void AddExtendedDeviceInfo(ExtendedDeviceInfo extendedDeviceInfo)
        {
            // When Devices holds an index for the device, the entry is inserted there to mirror
            // device order; for example, index 2 puts it third. Insert throws if that index
            // exceeds the current count. Otherwise the entry is appended.
            if (Devices.TryGetValue(extendedDeviceInfo.MainInfo, out var materizliedDeviceIndex))
            {
                __ExtendedDeviceInfos.Insert(materizliedDeviceIndex, extendedDeviceInfo);
                return;
            }
            
            __ExtendedDeviceInfos.Add(extendedDeviceInfo);
        }
        
        protected override void OnDevicesRemoved(IEnumerable<DeviceInfo> removedDevices)
        {
            DeviceInfo[] deviceInfos = removedDevices as DeviceInfo[] ?? removedDevices.ToArray();
            base.OnDevicesRemoved(deviceInfos);
            PostWhileAlive(() =>
            {
                // ToList takes a snapshot of the matches first, because removing from the
                // collection while the query enumerates it would throw.
                foreach (var box in __ExtendedDeviceInfos.Where(box => deviceInfos.Contains(box.MainInfo)).ToList())
                {
                    __ExtendedDeviceInfos.Remove(box);
                }
            });
        }
        
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (__ExtendedDeviceInfos != null)
            {
                // This is the same instance the view model passed in, so clearing it empties the
                // bound list.
                __ExtendedDeviceInfos.Clear();
                __ExtendedDeviceInfos = null;
            }
        }
    }
}
