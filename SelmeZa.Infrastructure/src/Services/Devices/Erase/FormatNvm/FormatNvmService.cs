/*
 * Hands out a FORMAT NVM drive for a device based on the route stored for it. An NVMe route gets a
 * drive with admin access over its own connection. Any other route, or no route, gets a drive
 * without admin access or connection, whose Format returns NotSent.
 */
using Microsoft.Extensions.Logging;

using SelmeZa.Common.Interfaces.Devices.Erase.FormatNvm;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Native.DriveConnection;

using System.Runtime.Versioning;

using static SelmeZa.Infrastructure.Services.Devices.Access.RouteAccess;

namespace SelmeZa.Infrastructure.Services.Devices.Erase.FormatNvm
{
    [SupportedOSPlatform("windows")]
    public class FormatNvmService : IFormatNvmService
    {
        private readonly ILogger<FormatNvmService> logger;
        private readonly DriveRouteStore driveRoutes;

        public FormatNvmService(ILogger<FormatNvmService> logger, DriveRouteStore driveRoutes)
        {
            this.logger = logger;
            this.driveRoutes = driveRoutes;
        }

        /// <summary>
        /// Opens the drive over its known route when that route is NVMe,
        /// otherwise hands out a drive without admin access.
        /// </summary>
        public IFormatNvmDrive Open(DeviceInfo deviceInfo)
        {
            // The route lookup decides the outcome: only a found route with DeviceType Nvme leads
            // to a drive that can send commands.
            var route = driveRoutes.RouteOf(deviceInfo, logger);
            if (route is null || route.DeviceType != DeviceType.Nvme)
            {
                return new FormatNvmDrive(deviceInfo, null, null, logger);
            }

            return FormatNvmDrive.Open(deviceInfo, route, logger);
        }
    }
}
