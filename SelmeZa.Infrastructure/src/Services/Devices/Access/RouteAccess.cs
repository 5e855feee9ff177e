using System.Runtime.Versioning;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Native.ATA.Sanitize;
using SelmeZa.Infrastructure.Native.ATA.Security;
using SelmeZa.Infrastructure.Native.DriveConnection;
using SelmeZa.Infrastructure.Native.NVMe;

namespace SelmeZa.Infrastructure.Services.Devices.Access;

/// <summary>
/// Build the route-backed control surface for a device. Each accessor returns null when the route
/// carries no capability of that control type, so the caller needs no route-type checks of its own.
/// </summary>
[SupportedOSPlatform("windows")]
internal static class RouteAccess
{
  public static IAtaSanitizeAccess AtaSanitize(IDriveConnection connection, KnownDriveRoute route)
  {
    // ATA controls exist only on SATA routes; any other device type, or a missing route, gives
    // null.
    if (route == null || route.DeviceType != DeviceType.Sata)
      return null;

    return AtaSanitizeAccess.For(connection, route.AtaRoute);
  }

  public static IAtaSecurityAccess AtaSecurity(
    IDriveConnection connection, KnownDriveRoute route)
  {
    if (route == null || route.DeviceType != DeviceType.Sata)
      return null;

    return AtaSecurityAccess.For(connection, route.AtaRoute);
  }

  public static INvmeAdminAccess NvmeAdmin(IDriveConnection connection, KnownDriveRoute route)
  {
    // A basic NVMe route gets no admin access, though it still gets status access below.
    if (route == null || route.DeviceType != DeviceType.Nvme || route.IsBasicNvme)
      return null;

    // A null protocol here means a direct drive, in the same way as in NvmeDrive.For.
    return NvmeAdminAccess.ForRoute(connection, route.NvmeProtocol);
  }

  public static INvmeStatusAccess NvmeStatus(IDriveConnection connection, KnownDriveRoute route)
  {
    if (route == null || route.DeviceType != DeviceType.Nvme)
      return null;

    return NvmeAdminAccess.StatusForRoute(connection, route.NvmeProtocol);
  }
}
