/*
 * Decides, for one Windows drive, which erase modes can run by looking up its known access route
 * and probing the matching command set. It also derives the drive-reported mode sets from raw ATA
 * or NVMe identify data. GetAvailability resolves the route, ForRoute picks SATA, basic NVMe or
 * NVMe admin handling, and EraseAvailabilityBuilder makes the per-mode decisions.
 */
using System.Runtime.Versioning;
using SelmeZa.Common.Interfaces.Devices.Erase;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Native;
using SelmeZa.Infrastructure.Native.ATA;
using SelmeZa.Infrastructure.Native.ATA.Security;
using SelmeZa.Infrastructure.Native.NVMe;
using SelmeZa.Infrastructure.Services.Devices.Access;

namespace SelmeZa.Infrastructure.Services.Devices.Erase;

[SupportedOSPlatform("windows")]
public class EraseModeAvailabilityService(DriveRouteStore driveRoutes)
    : IEraseModeAvailabilityService
{
    /// <summary>
    /// Without a stored route the result is Unknown; the USB bus type is passed on so ATA security
    /// erase can be marked blocked.
    /// </summary>
    public EraseAvailability GetAvailability(DeviceInfo deviceInfo) =>
        driveRoutes.TryGetRoute(deviceInfo, out var route) ?
            ForRoute(
                deviceInfo.DeviceNumber,
                deviceInfo.SupportedEraseModes,
                route,
                deviceInfo.BusType is StorageBusType.Usb
            )
        :
            EraseAvailabilityBuilder.Unknown();

    internal static EraseAvailability ForRoute(
        int physicalDriveId,
        IReadOnlySet<EraseMode> supported,
        KnownDriveRoute? route,
        bool isOverUsb
    )
    {
        var connection = new PerCommandDriveConnection(physicalDriveId);
        // SATA is tested first. A null route, or any other device type that is not basic NVMe,
        // falls through to the NVMe admin probe, and a null result there gives Unknown.
        if (route?.DeviceType is DeviceType.Sata)
            return EraseAvailabilityBuilder.ForSata(
                supported,
                RouteAccess.AtaSanitize(connection, route)?.RequiresWinPe,
                RouteAccess.AtaSecurity(connection, route)?.RequiresWinPe,
                isOverUsb
            );

        if (route?.IsBasicNvme is true)
            return EraseAvailabilityBuilder.ForBlockedBridge(supported);

        return RouteAccess.NvmeAdmin(connection, route) is { } access ?
                EraseAvailabilityBuilder.ForNvme(supported, access.RequiresWinPe)
            :
                EraseAvailabilityBuilder.Unknown();
    }

    internal static IReadOnlySet<EraseMode> SataModes(in ATA_IDENTIFY_DEVICE identify)
    {
        // Base security support comes from IsSecurityUsable, while enhanced support comes from the
        // parsed security state.
        var security = AtaSecurityState.FromIdentify(in identify);
        return EraseAvailabilityBuilder.SataModes(
            identify.GetSanitizeCapabilities(),
            new(identify.IsSecurityUsable(), security.EnhancedSupported)
        );
    }

    internal static IReadOnlySet<EraseMode> NvmeModes(byte[] identifyController) =>
        EraseAvailabilityBuilder.NvmeModes(
            NvmeIdentifyControllerParser.Parse(identifyController).SanitizeCapabilities
        );
}
