/*
 * Reports whether a device or file is already held elsewhere, notifying the given client before
 * returning true. Devices are found in the device service's list and judged by lock state. Files
 * are judged by whether a read-only open throws an IOException.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.UserInteraction;
using NotifyRequest = SelmeZa.Domain.Entities.UserInteraction.NotifyRequest;

namespace SelmeZa.CLI.Interaction.Commands;

public class IsInUseChecker
{
    public IsInUseChecker(IDeviceService deviceService) { __DeviceService = deviceService; }

    public bool CheckDeviceInUse(DeviceId deviceId, IClient client)
    {
        if (deviceId == null) { return false; }

        // The full list is fetched on every call, and the first device whose converted id equals
        // deviceId is used. If none matches, the method returns false.
        var device = __DeviceService.GetDevices(GetDevicesRequest.LongRequest)
                                    .ToList()
                                    .FirstOrDefault(x => x.ToDeviceId() == deviceId);

        if (device == null)
        {
            return false;
        }

        if (device.LockState != LockState.Unlocked)
        {
            client.Notify(new NotifyRequest.DeviceInUseByAnotherProcess(deviceId.Model, deviceId.Serial));

            return true;
        }

        return false;
    }

    public bool CheckIsFileInUse(string filePath, IClient client)
    {
        try
        {
            // The stream is closed as soon as the try block ends. Exceptions other than
            // IOException reach the caller.
            using var fs = File.Open(filePath,
                                     FileMode.Open,
                                     OpenMode.ReadOnly.GetFileAccess(),
                                     OpenMode.ReadOnly.GetFileShare());
        }
        catch (IOException)
        {
            client.Notify(new NotifyRequest.FileInUseByAnotherProcess(filePath));

            return true;
        }

        return false;
    }

    private readonly IDeviceService __DeviceService;
}
