using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Infrastructure.Native.NVMe;

internal static class NvmeDeviceReader
{
    /// <summary>
    /// True when the physical drive is an NVMe device with a valid device number.
    /// </summary>
    public static bool IsNvme(DeviceInfo? deviceInfo) =>
        deviceInfo is { BusType: StorageBusType.Nvme, DeviceNumber: >= 0 };

    public static NvmeControllerInfo? ReadController(DeviceInfo deviceInfo)
    {
        // A failed identify read gives null instead of an exception, so a missing controller is
        // not an error.
        if (!WinNVMe.TryGetIdentifyController(deviceInfo.DeviceNumber, out byte[]? identify))
        {
            return null;
        }

        return NvmeIdentifyControllerParser.Parse(identify);
    }
}
