namespace SelmeZa.Common.Interfaces.Devices;

/// <summary>
/// Picks the cost of a device listing: full info, basic info, or only the cache.
/// </summary>
public enum GetDevicesRequest
{
    /// <summary>
    /// Request a full info about a device. Can take some time as it reads serial, MODEL and other fields
    /// </summary>
    LongRequest,
    /// <summary>
    /// Request only basic info (guid, paths) without heavy info like Model, Serial and so on
    /// </summary>
    QuickRequest,
    /// <summary>
    /// Request a cached data. GetDevices/GetDeviceInfo call won't be executed.
    /// </summary>
    Cached
}
