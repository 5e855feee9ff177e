/*
 * Keeps a dashboard drive widget's collection of extended device records in step with the base
 * device list. On additions, the base runs first, then AddExtendedDeviceInfo is passed as the
 * callback for placing each extended record. On removals, the matching records are found at once
 * and removed on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.Common;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Dashboard;
using SelmeZa.UI.Controls;
using SelmeZa.UI.Extensions;
using SelmeZa.UI.Utils;
using SelmeZa.UI.ViewModels;

namespace SelmeZa.UI.Views.Dashboard;

public partial class DeviceWidgetViewModel : DeviceListViewModel
{
  public DeviceWidgetViewModel(IProcessesRepository repo) : base(repo)
  {
    HeaderName        = Str.Get("Dashboard_Drives");
    HeaderTooltip     = Str.Get("Dashboard_Drives_Tooltip");
  }

  private string HeaderName { get; }

  private string HeaderTooltip { get; }

  protected override void OnDevicesAdded(IEnumerable<DeviceInfo> addedDevices)
  {
    base.OnDevicesAdded(addedDevices);
    AddExtendedDeviceInfos(addedDevices, AddExtendedDeviceInfo);
  }

  private void AddExtendedDeviceInfo(ExtendedDeviceInfo extendedDeviceInfo)
  {
    // When Devices yields an index for the main record, the extended record is inserted there,
    // which must be at most the current count; otherwise it is appended.
    if (Devices.TryGetValue(extendedDeviceInfo.MainInfo, out int index))
      ExtendedDeviceInfos.Insert(index, extendedDeviceInfo);
    else ExtendedDeviceInfos.Add(extendedDeviceInfo);
  }

  protected override void OnDevicesRemoved(IEnumerable<DeviceInfo> removedDevices)
  {
    base.OnDevicesRemoved(removedDevices);
    // ToList takes a snapshot, so the posted loop removes items without enumerating the collection
    // it changes.
    var removedExtended = ExtendedDeviceInfos.Where(box => removedDevices.Contains(box.MainInfo)).ToList();
    PostInUIThread(() =>
    {
      foreach (var e in removedExtended)
      {
        ExtendedDeviceInfos.Remove(e);
      }
    });
  }

  protected override void Dispose(bool disposing)
  {
    base.Dispose(disposing);
    ExtendedDeviceInfos.Clear();
  }

  [ObservableProperty]
  private ObservableCollection<ExtendedDeviceInfo> __ExtendedDeviceInfos = [];

  [ObservableProperty]
  private bool __IsDevicePanelMaximizedVisible;
}
