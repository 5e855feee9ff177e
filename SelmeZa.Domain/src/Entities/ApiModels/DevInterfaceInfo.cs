/*
 * Immutable holder for a device path, its interface class GUID and a DevInfo; as a record,
 * equality compares all three fields.
 */
using System.Runtime.InteropServices;

namespace SelmeZa.Domain.Entities.ApiModels;

public sealed record DevInterfaceInfo
{
    public readonly string DevicePath;
    public readonly Guid InterfaceClassGuid;
    public readonly DevInfo DevInfo;

    public DevInterfaceInfo(string ADevicePath, Guid AInterfaceClassGuid, DevInfo ADevInfo)
    {
        DevicePath = ADevicePath;
        InterfaceClassGuid = AInterfaceClassGuid;
        DevInfo = ADevInfo;
    }
}
