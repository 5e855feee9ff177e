/*
 * Disposable watch whose Read asynchronously returns the drive's FrozenDriveStatus and takes a
 * cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelmeZa.Domain.Enums;

namespace SelmeZa.Common.Interfaces.Devices;

public interface IFrozenWatch : IDisposable
{
    /// Reads the drive's frozen status.
    Task<FrozenDriveStatus> Read(CancellationToken token);
}
