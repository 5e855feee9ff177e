using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Native.ATA.Security;

namespace SelmeZa.Infrastructure.Services.Devices;

// Watches one device's ATA security state and reports whether it is frozen.
//
// Each read looks the device up again rather than keeping one snapshot: after
// a replug the drive may have a different disk number, and a snapshot would
// go on asking the wrong device.
[SupportedOSPlatform("windows")]
internal sealed class FrozenWatch(
    DeviceInfo original,
    IDeviceService deviceService,
    Microsoft.Extensions.Logging.ILogger logger,
    Func<DeviceInfo, IAtaSecurityAccess?> accessFor) : IFrozenWatch
{
    /// <summary>
    /// Each call runs a fresh lookup and security read on the thread pool. The token only stops a
    /// read that has not started yet.
    /// </summary>
    public Task<FrozenDriveStatus> Read(CancellationToken token) =>
        Task.Run(ReadNow, token);

    // Nothing to release between reads: every read opens what it needs and
    // closes it.
    public void Dispose() { }

    FrozenDriveStatus ReadNow()
    {
        var device = FindAgain();
        var access = device is not null ? accessFor(device) : null;
        var security = access?.ReadState();
        // A drive that is not found, has no security access, or returns no state is reported as
        // NotFound, not as NotFrozen.
        return security is { } state ? StatusOf(in state) : FrozenDriveStatus.NotFound;
    }

    static FrozenDriveStatus StatusOf(in AtaSecurityState security)
    {
        if (!security.Supported)
        {
            return FrozenDriveStatus.NotFound;
        }

        if (!security.Frozen)
        {
            return FrozenDriveStatus.NotFrozen;
        }

        return FrozenDriveStatus.Frozen;
    }

    DeviceInfo? FindAgain()
    {
        try
        {
            // Refresh asks for a new lookup instead of a cached one, which is what lets a drive
            // that moved to another disk number be found.
            return deviceService.GetDeviceInfo(original.ToDeviceId(), GetDevicesRequest.LongRequest);
        }
        // The device genuinely isn't there - unplugged, or no longer showing up at all -
        // so there is nothing to read.
        catch (SelmeZa.Common.Exceptions.DeviceNotFoundException)
        {
            return null;
        }
        // Anything else - a query that couldn't be completed - is retried on the next
        // read, but it shows up in the log.
        catch (Exception exception)
        {
            logger.LogWarning(exception, "Can't find {Model} after replug", original.Model);
            return null;
        }
    }
}
