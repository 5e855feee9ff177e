/*
 * Tracks one device's lock taken through the shared lock service, so repeated Lock or Unlock calls
 * on one instance reach the service only once each way.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Interfaces;
using static SelmeZa.Common.Str;

namespace SelmeZa.Infrastructure.Services.Wrappers;

internal class DeviceLock
{
    private bool __WasLocked;
    private readonly IDeviceLockService __DeviceLockService;

    public DeviceLock(IDeviceLockService deviceLockService, DeviceId deviceId)
    {
        __DeviceLockService = deviceLockService;
        NameId = deviceId;
    }

    public DeviceId NameId { get; }
    public bool IsLocked => __WasLocked;

    public bool Lock()
    {
        if (!__WasLocked)
        {
            // A refused lock throws DeviceLockedException with a localized message naming model
            // and serial, so Lock never returns false.
            if (!__DeviceLockService.Lock(NameId))
                throw new DeviceLockedException(NameId, Get("DeviceInUseByOtherApp", new object[] { NameId.Model, NameId.Serial, "SelmeZa" }));
            __WasLocked = true;
        }
        return true;
    }

    public void Unlock()
    {
        if (__WasLocked)
        {
            __DeviceLockService.Unlock(NameId);
            __WasLocked = false;
        }
    }
}
