/*
 * Turns a device info lookup into a yes/no check of whether the device is attached.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Interfaces.Devices;

namespace SelmeZa.Common.Extensions;

public static class DeviceServiceExtensions
{
    public static bool IsAttached(this IDeviceService deviceService, DeviceId deviceId)
    {
        try
        {
            // The quick request is only a probe and its result is discarded; only
            // DeviceNotFoundException means detached, and any other exception propagates to the
            // caller.
            deviceService.GetDeviceInfo(deviceId, GetDevicesRequest.QuickRequest);
            return true;
        }
        catch (DeviceNotFoundException)
        {
            return false;
        }
    }
}
