/*
 * Disposable drive observer with events for device list and lock state changes, a current list,
 * and a two-flag Init.
 */
using System;
using System.Collections.Generic;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces.Devices;

public interface IDeviceObserverService : IDisposable
{
    event OnDevicesChanged DevicesChanged;
    event OnDevicesChanged LockStatesChanged;
    void Init(bool getAll, bool runTimer);
    IReadOnlyList<DeviceInfo> GetDevices();
}
