using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Erase;

namespace SelmeZa.Common.Interfaces.Devices.Erase;

public interface IEraseModeAvailabilityService
{
    /// <summary>
    /// Erase methods availability for a drive.
    /// </summary>
    EraseAvailability GetAvailability(DeviceInfo deviceInfo);
}
