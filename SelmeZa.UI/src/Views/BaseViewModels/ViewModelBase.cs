using SelmeZa.Common;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Infrastructure.Comparers;
using SelmeZa.UI.ApplicationNavigation;
using SelmeZa.UI.Controls.Modal.BasePopups;
using SelmeZa.UI.Controls.Selectors;
using SelmeZa.UI.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelmeZa.UI.Views.BaseViewModels;

/// <summary>
/// Base ViewModel for all ViewModels, containing common application services, fields and methods
/// </summary>
public class ViewModelBase : NavigatedViewModel
{
    // used inside ConcurrentDictionary
    protected static readonly DeviceInfoComparer __DeviceInfoComparer = new DeviceInfoComparer(false, true);

    /// <summary>
    /// Collection of observed devices.
    /// Key is the device itself and Value shows the order of the device.
    /// </summary>
    protected ConcurrentDictionary<DeviceInfo, int> Devices { get; } = new ConcurrentDictionary<DeviceInfo, int>(__DeviceInfoComparer);

    // Common services
    protected readonly IDeviceService __DeviceService = ApplicationServiceLocator.GetService<IDeviceService>();
    protected readonly IDeviceObserverService __DeviceObserverService = ApplicationServiceLocator.GetService<IDeviceObserverService>();
    protected readonly NavigationService __NavigationService = ApplicationServiceLocator.GetService<NavigationService>();
    protected readonly IUIThreadService __UIThreadService = ApplicationServiceLocator.GetService<IUIThreadService>();
    protected readonly IDialogService __DialogService = ApplicationServiceLocator.GetService<IDialogService>();


    private void OnDevicesChanged(IReadOnlyList<DeviceInfo> relevantDevices)
        => UpdateDevices(relevantDevices);

    private void UpdateDevices()
        => UpdateDevices(__DeviceObserverService.GetDevices());

    protected virtual void OnLockStatesChanged(IReadOnlyList<DeviceInfo> relevantDevices)
    {
    }

    /// <summary>
    /// Updates the observed collection of devices with the supplied list of devices.<br></br>
    /// <b>Example:</b> <br></br>
    /// Say we have the order of devices A = 1, B = 2.<br></br>
    /// This means, after each time a device gets added, this device gets an incremented index equal to # of elements.<br></br>
    /// So A = count of devices (0), B = count of devices (1)<br></br>
    /// Now we remove the A device from the 'Application', so the relevantDevices variable will lack this device,
    /// but the dictionary variable 'Devices' no. This will cause it to remove the device from the 'Devices' view
    /// and will cause an issue when a new device is added afterwards. 
    /// </summary>
    private void UpdateDevices(IReadOnlyList<DeviceInfo> relevantDevices)
    {
        // Changes are collected first and the hooks are called once per update, not once per
        // device.
        List<DeviceInfo> removableDevices = new List<DeviceInfo>();
        List<DeviceInfo> addableDevices = new List<DeviceInfo>();

        // Check which one doesn't exist in the relevantDevices list and removes it if that's the case
        foreach (var (device, order) in Devices)
        {
            // Membership uses the same comparer as the dictionary, so removal and lookup agree on
            // which devices count as equal.
            if (!relevantDevices.Contains(device, __DeviceInfoComparer))
            {
                removableDevices.Add(device);
            }
        }

        // Check if new device is added and has the order == the count of the dictionary and add it,
        // otherwise update it accordingly if the order is bigger/smaller
        int count = relevantDevices.Count;
        for (int i = 0; i < count; i++)
        {
            DeviceInfo deviceInfo = relevantDevices[i];

            // TryAdd only adds when no entry equal under __DeviceInfoComparer exists, so the index
            // i becomes the new device's order and the device is reported as added.
            if (Devices.TryAdd(deviceInfo, i))
            {
                addableDevices.Add(deviceInfo);
            }
            else
            {
                // An already known device takes its current position in the list, so the
                // dictionary value always mirrors the latest ordering rather than the order of
                // first arrival.
                if (Devices.TryGetValue(deviceInfo, out int prevOrder)
                    && prevOrder != i)
                {
                    // The update succeeds only if the stored order still equals prevOrder; if
                    // another thread changed it in between, this call leaves that value in place.
                    Devices.TryUpdate(deviceInfo, i, prevOrder);
                }
            }
        }

        // Remove all the devices that don't exist
        foreach (DeviceInfo removableDevice in removableDevices)
        {
            // Removal runs after the reorder loop; the removed devices are absent from
            // relevantDevices, so that loop never touches them.
            Devices.TryRemove(removableDevice, out int val);
        }

        // Removed devices are reported before added ones, and each hook runs only when its list is
        // non-empty. An empty relevantDevices list removes every known device.
        if (removableDevices.Count > 0)
        {
            OnDevicesRemoved(removableDevices);
        }

        if (addableDevices.Count > 0)
        {
            OnDevicesAdded(addableDevices);
        }
    }

    protected virtual void OnDevicesAdded(IEnumerable<DeviceInfo> addedDevices)
    {
    }

    protected virtual void OnDevicesRemoved(IEnumerable<DeviceInfo> removedDevices)
    {
    }

    /// <summary>
    /// Subscribing first and then reading the current list means changes made before the
    /// subscription still reach Devices.
    /// </summary>
    protected void SubscribeToDeviceCollectionChanges()
    {
        // Subscribe the DevicesChanged event handler
        __DeviceObserverService.DevicesChanged += OnDevicesChanged;
        // Lock state changes go straight to the overridable hook and do not touch Devices.
        __DeviceObserverService.LockStatesChanged += OnLockStatesChanged;

        // Manually call this to refresh any potential recent updates
        UpdateDevices();
    }

    /// <summary>
    /// Both handlers are detached together and must match the pair attached in
    /// SubscribeToDeviceCollectionChanges.
    /// </summary>
    protected void UnsubscribeFromDeviceCollectionChanges()
    {
        // Cleanup to prevent memory leaks
        if (__DeviceObserverService != null)
        {
            __DeviceObserverService.DevicesChanged -= OnDevicesChanged;
            __DeviceObserverService.LockStatesChanged -= OnLockStatesChanged;
        }
    }

    protected void PostInUIThread(Action action)
        => __UIThreadService.PostInUIThread(action);

    protected virtual void NavigateTo(ApplicationView page, object? navigationArguments = null)
        => __NavigationService.Navigate(page, navigationArguments);

    protected static BaseRequestData CreateBaseRequestData(DeviceRangeInfo deviceRangeInfo)
        => new BaseRequestData { SelectedDeviceRangeInfo = deviceRangeInfo };

    /// <summary>
    /// A drive counts as valid only when it reports a size above zero, so zero or negative sizes
    /// are rejected.
    /// </summary>
    protected bool IsValidDrive(DeviceInfo deviceInfo)
        => deviceInfo.SizeInBytes > 0;

    /// <summary>
    /// The drive name is passed into the localized "DriveInaccessibleError" text, and the caller
    /// awaits the user's answer to the dialog.
    /// </summary>
    protected async Task<DialogResult> ShowDriveInaccessibleError(string driveName)
        => await __DialogService.ShowError(Str.Get("DriveInaccessibleError", driveName));
}
