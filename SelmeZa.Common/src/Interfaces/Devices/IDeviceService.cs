/*
 * Main drive access contract: enumerates drives and reads their info at a chosen GetDevicesRequest
 * level, parses DeviceId strings, opens an IDevice in an OpenMode, and looks up bus type and USB
 * bridge.
 */
using System.Collections.Generic;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Snapshots;

namespace SelmeZa.Common.Interfaces.Devices;

public interface IDeviceService
{
    IEnumerable<DeviceInfo> GetDevices(GetDevicesRequest request);
    /// <summary>
    /// Defaults to QuickRequest, so callers wanting model and serial must ask for LongRequest.
    /// </summary>
    DeviceInfo GetDeviceInfo(DeviceId deviceId, GetDevicesRequest request = GetDevicesRequest.QuickRequest);
    DeviceId GetDeviceIdFromId(string id);
    IDevice GetDisk(DeviceId deviceId, OpenMode openMode);
    string GetDeviceBusTypeByNameId(NameId namedId);
    DriveUsbBridge GetUsbBridge(DeviceInfo deviceInfo);
}
