using System.Runtime.Versioning;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Infrastructure.Native.Storage;
using SelmeZa.Infrastructure.Services.Devices.Access;

namespace SelmeZa.Infrastructure.Services.Devices;

/// <summary>
/// Reads the online state through the Windows storage stack, so only Windows is supported.
/// </summary>
[SupportedOSPlatform("windows")]
public class DiskOnlineStateService : IDiskOnlineStateService
{
    // Null when the disk number is unknown or the online state could not be read.
    public bool? IsOnline(int deviceNumber) =>
        deviceNumber < 0
        ? null
        : WinStorageDevice.IsOffline(deviceNumber) is { } offline
            ? !offline
            : null;
}
