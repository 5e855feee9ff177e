using System.Runtime.Versioning;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Infrastructure.Native.Storage;

namespace SelmeZa.Infrastructure.Services.Devices;

/// <summary>
/// Reads the removable-media flag of the storage descriptor, so only Windows is supported.
/// </summary>
[SupportedOSPlatform("windows")]
public class RemovableMediaService : IRemovableMediaService
{
    // An unknown disk number is not removable media.
    public bool IsRemovableMedia(int deviceNumber) =>
        deviceNumber >= 0 && WinStorageDevice.IsRemovableMedia(deviceNumber);
}
