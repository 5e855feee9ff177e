using Microsoft.Extensions.Logging;
using SelmeZa.Domain.Entities;
using SelmeZa.Infrastructure.Native.Storage;

namespace SelmeZa.Infrastructure.Services.Devices;

// Remembers where a drive answers: the route and the disk number it last
// answered through, tied to the identity the entry was opened for.
//
// A disk number is what Windows hands out and may belong to another drive
// after a replug, so a remembered route only counts while the number (and,
// where known, the serial) still match.
public sealed class DriveRouteStore
{
    // One record per device path rather than parallel dictionaries keyed the
    // same way: the routes only mean something for the drive they were
    // learned from, and they are dropped together with it.
    readonly Dictionary<string, DriveRoutes> __Drives = new(StringComparer.OrdinalIgnoreCase);
    readonly Lock __Lock = new();

    sealed record DriveRoutes(string IdentityKey)
    {
        // Last route the drive actually answered through, with the disk
        // number and serial it had at that time.
        public RouteAtNumber? Route { get; init; }

        // Where a probe last got this drive to answer. Kept apart from Route:
        // the probe never seeds Route.
        public RouteAtNumber? Probed { get; init; }
    }

    // No IdentityKey of its own: it lives in one DriveRoutes entry and only
    // applies while that entry's identity is the current one.
    sealed record RouteAtNumber(int PhysicalDriveId, string Serial, KnownDriveRoute Route);

    // Opens an entry for the device path under the given identity. Returns
    // true when a different identity was replaced, false when the identity is
    // unchanged or the path was not known before.
    internal bool Begin(string devicePath, string identityKey, out string? previousKey)
    {
        using (__Lock.EnterScope())
        {
            // Paths compare case-insensitively, but identity keys compare exactly, so keys that
            // differ only in case count as a new identity.
            previousKey = __Drives.TryGetValue(devicePath, out var drive) ? drive.IdentityKey : null;
            if (previousKey == identityKey)
            {
                return false;
            }

            // A new identity starts with no routes: Route and Probed learned under the old
            // identity are dropped.
            __Drives[devicePath] = new DriveRoutes(identityKey);
            // A path seen for the first time returns false, because nothing was replaced.
            return previousKey != null;
        }
    }

    // Records the route a command actually reached the drive through. Ignored
    // when the device path no longer belongs to that identity.
    internal void RememberRoute(string devicePath, string identityKey, int physicalDriveId, string? serial, KnownDriveRoute route)
    {
        using (__Lock.EnterScope())
        {
            var drive = CurrentLocked(devicePath, identityKey);
            if (drive is null)
            {
                return;
            }

            // A negative disk number clears the remembered route instead of storing one that could
            // never match a DeviceInfo.
            var routeAtNumber = physicalDriveId >= 0 ? new RouteAtNumber(physicalDriveId, serial, route) : null;
            // Records compare by value, so an identical route at the same number and serial
            // changes nothing.
            if (drive.Route == routeAtNumber)
            {
                return;
            }

            // A disk number names at most one drive, so any other drive still
            // remembered on this number loses its route. It is demoted rather
            // than removed.
            if (routeAtNumber is not null)
            {
                // Only the first other entry on this number is demoted; there is at most one,
                // because every earlier call cleared the others before storing.
                var displaced = __Drives.FirstOrDefault(it =>
                    it.Value.Route?.PhysicalDriveId == physicalDriveId
                    && !string.Equals(it.Key, devicePath, StringComparison.OrdinalIgnoreCase));
                var value = displaced.Value;
                if (value != null)
                {
                    // The displaced entry keeps its identity and its probed route; only Route is
                    // cleared.
                    __Drives[displaced.Key] = value with { Route = null };
                }
            }

            __Drives[devicePath] = drive with { Route = routeAtNumber };
        }
    }

    // The identity the entry was opened for.
    internal string? IdentityKeyOf(string devicePath)
    {
        using (__Lock.EnterScope())
        {
            return __Drives.TryGetValue(devicePath, out var drive) ? drive.IdentityKey : null;
        }
    }

    // Only for the same drive under the same identity.
    internal KnownDriveRoute? RouteOfIdentity(string devicePath, string identityKey)
    {
        using (__Lock.EnterScope())
        {
            var drive = CurrentLocked(devicePath, identityKey);
            return drive?.Route?.Route;
        }
    }

    // Same identity and the same disk number: a route remembered on another
    // number says nothing about this one.
    internal KnownDriveRoute? RouteOfIdentity(string devicePath, string identityKey, int physicalDriveId)
    {
        using (__Lock.EnterScope())
        {
            var remembered = CurrentLocked(devicePath, identityKey)?.Route;
            return remembered != null && remembered.PhysicalDriveId == physicalDriveId ? remembered.Route : null;
        }
    }

    // Only while the drive is the same: same disk number and same serial.
    internal KnownDriveRoute? ProbedRouteOf(DeviceInfo deviceInfo)
    {
        using (__Lock.EnterScope())
        {
            return __Drives.TryGetValue(deviceInfo.DevicePath, out var drive) ? RouteOfSameDrive(drive.Probed, deviceInfo) : null;
        }
    }

    // Records where a probe found the drive answering. Ignored when the
    // device path no longer belongs to that identity.
    internal void RememberProbed(DeviceInfo deviceInfo, string identityKey, KnownDriveRoute route) =>
        Update(deviceInfo.DevicePath, identityKey, drive => drive with
        {
            Probed = new RouteAtNumber(deviceInfo.DeviceNumber, deviceInfo.Serial, route),
        });

    // Drops every drive whose device path is no longer present and returns
    // the paths that were dropped.
    internal IReadOnlyList<string> ForgetAllExcept(IReadOnlySet<string> presentDevicePaths)
    {
        // The input set is copied into a case-insensitive set, so the comparer of the caller's set
        // does not matter.
        var present = new HashSet<string>(presentDevicePaths, StringComparer.OrdinalIgnoreCase);
        using (__Lock.EnterScope())
        {
            // Materialized with ToList before any Remove, because removing entries while
            // enumerating Keys would throw.
            var stale = __Drives.Keys.Where(it => !present.Contains(it)).ToList();
            foreach (var path in stale)
            {
                __Drives.Remove(path);
            }

            return stale;
        }
    }

    /// <summary>
    /// Unlike RouteOfIdentity, this needs no identity key. It matches on disk number and serial
    /// instead, with an exact, case-sensitive serial comparison.
    /// </summary>
    internal bool TryGetRoute(DeviceInfo deviceInfo, out KnownDriveRoute route)
    {
        using (__Lock.EnterScope())
        {
            route = __Drives.TryGetValue(deviceInfo.DevicePath, out var drive) ? RouteOfSameDrive(drive.Route, deviceInfo) : null;
        }

        return route != null;
    }

    internal KnownDriveRoute? RouteOf(DeviceInfo deviceInfo, Microsoft.Extensions.Logging.ILogger logger)
    {
        if (TryGetRoute(deviceInfo, out var route))
        {
            return route;
        }

        logger.LogWarning("No known route to {Model}", deviceInfo.Model);
        return null;
    }

    static KnownDriveRoute? RouteOfSameDrive(RouteAtNumber? known, DeviceInfo deviceInfo) =>
        known != null
        && known.PhysicalDriveId == deviceInfo.DeviceNumber
        && string.Equals(known.Serial, deviceInfo.Serial, StringComparison.Ordinal)
        ? known.Route
        : null;

    // Must be called under __Lock. The entry only while `devicePath` is still
    // that drive under that exact identity, otherwise null.
    DriveRoutes? CurrentLocked(string devicePath, string identityKey) =>
        __Drives.TryGetValue(devicePath, out var drive) && drive.IdentityKey == identityKey
            ? drive
            : null;

    /// <summary>
    /// change runs under the lock, so it must not call back into this store.
    /// </summary>
    void Update(string devicePath, string identityKey, Func<DriveRoutes, DriveRoutes> change)
    {
        using (__Lock.EnterScope())
        {
            var drive = CurrentLocked(devicePath, identityKey);
            if (drive is not null)
            {
                __Drives[devicePath] = change(drive);
            }
        }
    }
}
