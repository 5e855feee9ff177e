/*
 * Event handler signature carrying the drives relevant to a device change.
 */
using System.Collections.Generic;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces.Devices;

public delegate void OnDevicesChanged(IReadOnlyList<DeviceInfo> relevantDevices);
