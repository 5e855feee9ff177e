using System.Threading;
using System.Threading.Tasks;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Common.Interfaces.Devices;

public interface IDeviceDetailsService
{
    /// <summary>
    /// Always reads from the drive; use WaitForDetails to reuse a read already running.
    /// </summary>
    Task<DeviceDetails> GetDetails(DeviceInfo deviceInfo, CancellationToken token = default);

    /// <summary>
    /// Returns the cached real details, or waits out a read already in flight instead of issuing
    /// a duplicate command.
    /// </summary>
    Task<DeviceDetails> WaitForDetails(DeviceInfo deviceInfo, CancellationToken token = default);

    /// <summary>Cached real details without touching the wire, or null.</summary>
    Task<DeviceDetails> GetKnownDetails(DeviceInfo deviceInfo, CancellationToken token = default);
}
