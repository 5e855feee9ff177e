using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces.Devices.Erase.SecureErase;

public interface ISecureEraseService
{
    /// <summary>
    /// The caller owns and disposes the returned drive.
    /// </summary>
    ISecureEraseDrive Open(DeviceInfo deviceInfo);
    /// <summary>
    /// Opens a watch on a frozen drive.
    /// </summary>
    IFrozenWatch OpenFrozenWatch(DeviceInfo deviceInfo);
}
