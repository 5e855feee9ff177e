using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Infrastructure.Native.ATA;
using SelmeZa.Infrastructure.Services.Devices.Access;

namespace SelmeZa.Infrastructure.Services.Devices;

// Spins a drive up from Power-Up In Standby while holding the drive's access
// gate, so no other blocking command reaches it during the power sequence.
[SupportedOSPlatform("windows")]
public class DrivePowerService : IDrivePowerService
{
    readonly DriveAccessGate __Gate;
    readonly DriveAccess __DriveAccess;
    readonly Microsoft.Extensions.Logging.ILogger __Logger;

    public DrivePowerService(
        DriveAccessGate gate,
        DriveAccess driveAccess,
        Microsoft.Extensions.Logging.ILogger<DrivePowerService> logger)
    {
        __Gate = gate;
        __DriveAccess = driveAccess;
        __Logger = logger;
    }

    public async Task<bool> SpinUp(DeviceInfo device)
    {
        // A negative number means the disk number is unknown, so no spin-up is tried and false is
        // reported.
        if (device.DeviceNumber < 0)
        {
            return false;
        }

        // Taken before the spin-up and held until this method returns, logging included.
        using var _ = await __Gate.Enter(device);

        // The power sequence blocks for a while; run it on the thread pool
        // instead of occupying the calling thread.
        var ok = await Task.Run(() => __DriveAccess.SpinUp(device));
        __Logger.LogInformation("Spin-up of {Model} from Power-Up In Standby: {Result}",
            device.Model, ok ? "done" : "failed");
        return ok;
    }
}
