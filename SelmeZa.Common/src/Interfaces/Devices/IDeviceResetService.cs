/*
 * Declares an asynchronous, cancellable contract for attempting a device reset, given a native
 * handle, model and file path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelmeZa.Common.Interfaces.Devices;

public interface IDeviceResetService
{
    Task TryResetDevice(
        IntPtr handle,
        string model,
        string filePath,
        CancellationToken cancellationToken);
}
