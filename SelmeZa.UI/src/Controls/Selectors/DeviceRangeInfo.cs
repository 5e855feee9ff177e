using SelmeZa.Domain.Entities;

namespace SelmeZa.UI.Controls.Selectors;

/// <summary>
/// A selected drive and its size; no drive gives size 0.
/// </summary>
public record DeviceRangeInfo(DeviceInfo? DeviceInfo, long SizeInBytes)
{
    public static DeviceRangeInfo FromDeviceInfo(DeviceInfo? deviceInfo)
        => new(deviceInfo, deviceInfo?.SizeInBytes ?? 0);
}
