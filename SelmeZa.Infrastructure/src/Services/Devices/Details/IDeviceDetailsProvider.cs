using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Infrastructure.Services.Devices.Details;

/// <summary>
/// Contract for one bus-specific detail reader; a caller picks the provider whose CanHandle accepts
/// the device's bus type.
/// </summary>
public interface IDeviceDetailsProvider
{
    bool CanHandle(StorageBusType busType);
    DeviceDetails GetDetails(DeviceInfo deviceInfo, CancellationToken token);

    /// <summary>
    /// Parses the single link and topology for the device. Writes nothing to the
    /// device and opens no vendor channel. Returns the neutral values when the
    /// connection cannot be determined.
    /// </summary>
    (LinkInfo Link, DeviceLocation Location, UsbBridgeInfo? Bridge) ReadConnection(DeviceInfo deviceInfo)
    {
        // Default for providers with no topology source: unknown link and location, no bridge.
        return (LinkInfo.Unknown, DeviceLocation.Unknown, null);
    }

    /// <summary>
    /// Compatibility overload for providers that do not need staged publication.
    /// </summary>
    DeviceDetails GetDetails(DeviceInfo deviceInfo, CancellationToken token, Action<DeviceDetails>? onFirstPart)
    {
        // Ignores onFirstPart, so the callback is never invoked and the full result is returned
        // only at the end.
        return GetDetails(deviceInfo, token);
    }
}
