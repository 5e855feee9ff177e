using System;
using System.Threading;
using System.Threading.Tasks;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces.Devices;

/// <summary>
/// Serializes blocking commands per drive; callers hold the returned token for the whole command.
/// </summary>
public interface IBlockingCommandGuard
{
    /// Enters a blocking command on a drive. Returns an IDisposable that exits the command on dispose.
    Task<IDisposable> Enter(DeviceInfo device, CancellationToken token);
}
