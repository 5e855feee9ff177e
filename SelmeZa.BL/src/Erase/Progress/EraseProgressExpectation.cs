/*
 * Decides whether a firmware erase mode is expected to report its progress on a given device.
 * Overwrite modes count as known. So does a device that can no longer be found, and so does a
 * device that lists no supported erase modes. Only sanitize modes on a found device with listed
 * modes can be ruled unknown.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;

namespace SelmeZa.BL.Erase.Progress;

public sealed class EraseProgressExpectation
{
    private readonly IDeviceService __DeviceService;
    private readonly IWinPEService __WinPeService;

    public EraseProgressExpectation(IDeviceService deviceService, IWinPEService winPeService)
    {
        __DeviceService = deviceService;
        __WinPeService = winPeService;
    }

    public bool IsKnown(EraseMode mode, NameId targetId)
    {
        if (!mode.IsOverwrite())
        {
            DeviceInfo? target = FindTarget(targetId.FromNameId<DeviceId>());
            if (target?.SupportedEraseModes is { Count: > 0 } supported)
            {
                bool isNvme = target.BusType == StorageBusType.Nvme;
                // Block sanitize is unknown on NVMe. Any other sanitize mode is unknown only on a
                // non-NVMe HDD outside WinPE, so such an HDD becomes known when running in WinPE.
                bool isKnown = mode switch
                {
                    EraseMode.SanitizeBlock => !isNvme,
                    _ when mode.IsSanitize() => target.DeviceType != DeviceType.Hdd || isNvme ||
                        __WinPeService.IsRunningInWinPE(),

                    _ => true
                };

                return isKnown;
            }
        }

        return true;
    }

    /// <summary>
    /// A device that is not found yields null, which IsKnown treats as known.
    /// </summary>
    private DeviceInfo? FindTarget(DeviceId deviceId)
    {
        try
        {
            return __DeviceService.GetDeviceInfo(deviceId, GetDevicesRequest.QuickRequest);
        }
        catch (DeviceNotFoundException)
        {
            return null;
        }
    }
}
