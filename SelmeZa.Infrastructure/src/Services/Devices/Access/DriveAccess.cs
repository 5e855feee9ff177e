using Microsoft.Extensions.Logging;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Native;
using SelmeZa.Infrastructure.Native.ATA;
using SelmeZa.Infrastructure.Native.ATA.Security;
using SelmeZa.Infrastructure.Native.DriveConnection;
using SelmeZa.Infrastructure.Native.SCSI;
using SelmeZa.Infrastructure.Services.Devices.Details;
using System.Runtime.Versioning;

namespace SelmeZa.Infrastructure.Services.Devices.Access;

/// <summary>
/// Opens a drive by its route.
///
/// Opening takes two steps: find the route - remembered, or probed until one
/// answers - then build the drive over that route. Probed routes are
/// remembered, so a drive is not probed again on every use.
/// </summary>
[SupportedOSPlatform("windows")]
public class DriveAccess
{
    private readonly ILogger<DriveAccess> __Logger;
    private readonly DriveRouteStore __RouteStore;

    public DriveAccess(ILogger<DriveAccess> logger, DriveRouteStore driveRoutes)
    {
        __Logger = logger;
        __RouteStore = driveRoutes;
    }

    /// <summary>
    /// Opens a drive speaking ATA over its remembered route, or over
    /// whichever route answers a probe.
    ///
    /// The connection is per-command, so a transport that refuses to stay open
    /// between commands still serves every command the drive takes.
    /// </summary>
    public AtaDrive? OpenAta(DeviceInfo deviceInfo)
    {
        // A connection is created per call. It is handed to the drive, which resolves the drive
        // number per command.
        var connection = new PerCommandPathConnection(deviceInfo.DevicePath);
        // Any route that is not ATA, including an NVMe one or none at all, ends up here and yields
        // no ATA drive.
        if (RouteTo(deviceInfo) is not { DeviceType: DeviceType.Sata } route)
        {
            __Logger.LogDebug("Failed to read ATA identify sector for {Model}", deviceInfo.Model);
            return null;
        }

        // Identifying again over the route builds a passport from the drive actually present now,
        // not only from the stored route.
        if (Identify(connection, route.AtaRoute) is { } passport)
        {
            return AtaDrive.For(connection, passport);
        }

        __Logger.LogDebug("ATA identify over known route failed for {Model}", deviceInfo.Model);
        return null;
    }

    /// <summary>
    /// Opens a drive speaking NVMe - over its remembered route, natively
    /// where the operating system already reports it as NVMe, or over
    /// whichever route answers a probe.
    /// </summary>
    public NvmeDrive? OpenNvme(DeviceInfo deviceInfo)
    {
        var connection = new PerCommandPathConnection(deviceInfo.DevicePath);

        //  Only an NVMe route opens the drive as NVMe.
        var route = __RouteStore.TryGetRoute(deviceInfo, out var remembered)
            ? remembered
            : deviceInfo.BusType == StorageBusType.Nvme
                ? KnownDriveRoute.Nvme()
                : Probe(deviceInfo);

        if (route is not { DeviceType: DeviceType.Nvme })
        {
            return null;
        }

        return NvmeDrive.For(connection, route);
    }

    /// <summary>
    /// Access to the ATA security feature set over the drive's route.
    /// </summary>
    internal IAtaSecurityAccess OpenAtaSecurity(DeviceInfo deviceInfo)
    {
        var connection = new PerCommandPathConnection(deviceInfo.DevicePath);
        // The route comes from the store's own lookup; no probe is sent here.
        return RouteAccess.AtaSecurity(connection, __RouteStore.RouteOf(deviceInfo, __Logger));
    }

    /// <summary>
    /// Sends a drive the spin-up command. Nothing is done where no drive is
    /// connected at the device's path.
    /// </summary>
    public bool SpinUp(DeviceInfo deviceInfo)
    {
        // The spin-up is sent natively by drive number, whatever route is remembered. This
        // includes drives behind a bridge.
        var number = new PerCommandPathConnection(deviceInfo.DevicePath).CurrentDriveNumber;
        return number >= 0 && WinATA.SpinUp(number);
    }

    /// <summary>
    /// Finds the route a drive answers on by probing, unless one was already
    /// probed. Nothing is probed where the drive has no identity key or the
    /// drive connected at the path is not the one described.
    /// </summary>
    private KnownDriveRoute? Probe(DeviceInfo deviceInfo)
    {
        //  A route probed before is reused rather than asking the drive again.
        if (__RouteStore.ProbedRouteOf(deviceInfo) is { } answered) return answered;

        // Without an identity key, the probed route could not be remembered against this drive, so
        // no probe is sent at all.
        var identityKey = __RouteStore.IdentityKeyOf(deviceInfo.DevicePath);
        var number = new PerCommandPathConnection(deviceInfo.DevicePath).CurrentDriveNumber;
        // A number that differs from the described device number means another drive now sits at
        // the path, and probing it would record the wrong route.
        if (identityKey is null || number < 0 || number != deviceInfo.DeviceNumber) return null;

        if (Find(deviceInfo, number) is not { } passport)
        {
            __Logger.LogDebug("No route answered for {Model}", deviceInfo.Model);
            return null;
        }

        // Only a route that answered is remembered. A failed probe stores nothing and is retried
        // on the next open.
        __RouteStore.RememberProbed(deviceInfo, identityKey, passport.Route);
        return passport.Route;
    }

    private BridgeAnswer? Find(DeviceInfo deviceInfo, int physicalDriveId)
    {
        __Logger.LogDebug("Probing route for {Model}: native, then bridge pass-through", deviceInfo.Model);
        return BridgeProbe.Extended(deviceInfo, physicalDriveId);
    }

    /// <summary>
    /// The route a drive is opened by: the remembered one where there is
    /// one, otherwise the one a probe finds.
    /// </summary>
    private KnownDriveRoute? RouteTo(DeviceInfo deviceInfo)
    {
        return __RouteStore.TryGetRoute(deviceInfo, out var route) ? route : Probe(deviceInfo);
    }

    /// <summary>
    /// The drive's own answer to IDENTIFY DEVICE - through the USB route
    /// where there is one, natively otherwise.
    /// </summary>
    private static AtaPassport? Identify(IDriveConnection connection, AtaUsbRoute? route)
    {
        // The drive stays open for the single identify and is disposed when this method returns,
        // on every path.
        using var drive = connection.OpenForCommands();
        if (route is { } known)
        {
            // The raw sector is kept in the passport along with the parsed answer and the route it
            // came over.
            return WinSCSI.IdentifyAtaDeviceThroughtUSB(drive, known, out var raw) is { } through
                ? new AtaPassport(through, known, raw)
                : null;
        }

        return WinATA.IdentifyDevice(drive, out var native) is { } answered
            ? new AtaPassport(answered, null, native)
            : null;
    }
}
