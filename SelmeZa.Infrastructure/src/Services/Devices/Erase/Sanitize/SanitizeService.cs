/*
 * Picks the sanitize drive for a device from its known route. A SATA route whose ATA route can
 * carry SANITIZE gets an ATA sanitize drive, and any NVMe route gets an NVMe sanitize drive.
 * Everything else gets an UnreachableSanitizeDrive that fails every request and logs its reason,
 * so Open never returns null.
 */
using Microsoft.Extensions.Logging;

using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices.Erase.Sanitize;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Native.ATA.Sanitize;

using System.Runtime.Versioning;

using static SelmeZa.Infrastructure.Services.Devices.Access.RouteAccess;

namespace SelmeZa.Infrastructure.Services.Devices.Erase.Sanitize
{
    [SupportedOSPlatform("windows")]
    public class SanitizeService : ISanitizeService
    {
        private const string NO_ROUTE_REASON = "no known route to it";

        private readonly ILogger<SanitizeService> logger;
        private readonly IWinPEService winPeService;
        private readonly DriveRouteStore driveRoutes;

        public SanitizeService(ILogger<SanitizeService> logger, IWinPEService winPeService, DriveRouteStore driveRoutes)
        {
            this.logger = logger;
            this.winPeService = winPeService;
            this.driveRoutes = driveRoutes;
        }

        public ISanitizeDrive Open(DeviceInfo deviceInfo)
        {
            KnownDriveRoute? route = driveRoutes.RouteOf(deviceInfo, logger);

            if (route is not null)
            {
                switch (route.DeviceType)
                {
                    // The when clause lets a SATA route that fails the reach check drop out of the
                    // switch to the bridge check below.
                    case DeviceType.Sata when AtaSanitizeAccess.CanReach(route.AtaRoute):
                        return AtaSanitizeDrive.Open(deviceInfo, route, logger, winPeService);
                    case DeviceType.Nvme:
                        return NvmeSanitizeDrive.Open(deviceInfo, route, logger, winPeService);
                }

                // A SATA route whose ATA route couldn't carry SANITIZE names its bridge type in
                // the reason.
                if (route.DeviceType == DeviceType.Sata && route.AtaRoute is { } bridge)
                {
                    return new UnreachableSanitizeDrive(deviceInfo, $"its {bridge.Type} bridge can't pass SANITIZE", logger);
                }
            }

            // Reached when there is no route, when the route has any other device type, or when a
            // SATA route matched neither case above.
            return new UnreachableSanitizeDrive(deviceInfo, NO_ROUTE_REASON, logger);
        }
    }
}
