using System.Collections.Generic;
using SelmeZa.Common.Entities;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces.Devices;

/// <summary>
/// A service executing all blocking device operations in a device execution thread.
/// Some devices are unstable and may hang for several seconds, so we must run it in a separate thread.
/// Also we should avoid crashes of the app when any device operation crashed.
/// </summary>
public interface IDeviceCacherService
{
    /// <summary>
    /// Returns all attached devices
    /// </summary>
    /// <param name="request">If LongRequest - full info, if QuickRequest - basic info only</param>
    /// <returns>An array of DeviceInfo</returns>
    IEnumerable<DeviceInfo> GetDevices(GetDevicesRequest request);
    /// <summary>
    /// Extracts DeviceId class object from a string
    /// </summary>
    /// <param name="id">A string with Device ID</param>
    DeviceId GetDeviceIdFromId(string id);
    /// <summary>
    /// Returns a path of a device, e.g. \\.\PhysicalDrive5
    /// </summary>
    /// <param name="deviceId">Device Id preliminary found with GetDevices</param>
    string GetDevicePath(DeviceId deviceId);
    /// <summary>
    /// Returns basic info of a device with known Device ID
    /// </summary>
    /// <param name="deviceId">Device Id preliminary found with GetDevices</param>
    DeviceInfo GetDeviceInfo(DeviceId deviceId);
}
