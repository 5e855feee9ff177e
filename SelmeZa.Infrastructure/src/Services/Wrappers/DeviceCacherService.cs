/*
 * Builds a numbered, cached list of disks from the setup API and answers lookups by short id,
 * system id, device path or full info. A non-Cached GetDevices request fetches a full or quick
 * device list and hands it to UpdateCache, which sorts it and rebuilds four dictionaries. It then
 * tells the setup API the cached paths, outside the lock. All reads and writes of the dictionaries
 * go through __CacheLock. UpdateCache re-enters that lock while GetDevices already holds it, which
 * C# lock allows on the same thread. Short ids "d1", "d2" and so on follow the sorted order, so
 * boot or system disks come first.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.ApiModels;
using SelmeZa.Domain.Enums;
using System.Collections.Frozen;

namespace SelmeZa.Infrastructure.Services.Wrappers;

/// <summary>
/// Represents a service that allows to get and cache the device list.
/// </summary>
public class DeviceCacherService : IDeviceCacherService
{
    private readonly IDeviceLockService __DeviceLockService;
    private readonly ISetupApiService __SetupApiService;
    private readonly IWinPEService __WinPEService;
    private readonly IFirmwareErasingDrives __FirmwareErasingDrives;
    /// <summary>
    /// This dictionary and __DeviceInfoCache are filled in the same loop with the same DeviceId
    /// keys, so their key sets always match.
    /// </summary>
    private readonly Dictionary<DeviceId, string> __DevicePathCache;
    private readonly Dictionary<string, DeviceId> __ShortDeviceIDCache;
    private readonly Dictionary<string, DeviceId> __SystemDeviceIDCache;
    private readonly Dictionary<DeviceId, DeviceInfo> __DeviceInfoCache;
    private readonly object __CacheLock;

    public DeviceCacherService(IDeviceLockService deviceLockService, ISetupApiService setupApiService, IWinPEService winPEService, IFirmwareErasingDrives firmwareErasingDrives)
    {
        __DeviceLockService = deviceLockService;
        __SetupApiService = setupApiService;
        __WinPEService = winPEService;
        __FirmwareErasingDrives = firmwareErasingDrives;
        __DevicePathCache = [];
        __ShortDeviceIDCache = [];
        __SystemDeviceIDCache = [];
        __DeviceInfoCache = [];
        __CacheLock = new object();
    }

    private void UpdateCache(IEnumerable<DevInterfaceInfo> deviceList)
    {
        int i = 1; // Start at 1 to avoid windows list disk from 0.
        // Sorting puts system or WinPE boot disks first, then orders by model and then serial,
        // ignoring case. Example: a system disk gets d1, and two other disks with models "a" and
        // "B" get d2 and d3, whatever order the API returned them in.
        List<DevInterfaceInfo> processed = deviceList
            .Where(it => it != null && it.DevInfo != null)
            .OrderByDescending(it => IsSystemDisk(it.DevInfo)) // Order by system disk.
            .ThenBy(it => it.DevInfo.Model ?? string.Empty, StringComparer.OrdinalIgnoreCase) // Sort by model name.
            .ThenBy(it => it.DevInfo.Serial ?? string.Empty, StringComparer.OrdinalIgnoreCase) // Sort by serial.
            .ToList();

        lock (__CacheLock)
        {
            // All four maps are cleared so devices no longer reported disappear; the rebuild
            // happens as a whole under the lock, so readers never see a half-filled cache.
            __DevicePathCache.Clear();
            __ShortDeviceIDCache.Clear();
            __SystemDeviceIDCache.Clear();
            __DeviceInfoCache.Clear();

            foreach (var retrievedDeviceInfo in processed)
            {
                DeviceId deviceId = retrievedDeviceInfo.ToDeviceId();
                // Save device path.
                __DevicePathCache[deviceId] = retrievedDeviceInfo.DevicePath;
                // Cache info
                __ShortDeviceIDCache[GetShortID(i)] = deviceId;
                __SystemDeviceIDCache[retrievedDeviceInfo.DevInfo.DeviceId] = deviceId;
                // The same i feeds the short-id key and CliShortId, so the id shown in DeviceInfo
                // always resolves back through GetDeviceIdFromId.
                __DeviceInfoCache[deviceId] = ConvertToDeviceInfo(retrievedDeviceInfo, i);

                i++;
            }
        }
    }

    public IEnumerable<DeviceInfo> GetDevices(GetDevicesRequest request)
    {
        // Populate cache if recache is requried.
        List<string>? newOpenedDevices = null;

        DeviceInfo[] resultDevices;
        lock (__CacheLock)
        {
            // Only recache devices when replace or requires recache if in add.
            if (request != GetDevicesRequest.Cached)
            {
                // LongRequest enumerates every device; any other non-Cached request does a quick
                // listing, passing the paths of drives that are currently locked.
                IEnumerable<DevInterfaceInfo> retrievedDevices =
                    request == GetDevicesRequest.LongRequest ?
                    __SetupApiService.GetAllDeviceList() :
                    __SetupApiService.QuickGetDeviceList(
                        [.. __DeviceInfoCache.Keys.Where(it => __DeviceLockService.IsLocked(it) != LockState.Unlocked)
                        .Select(it => __DevicePathCache[it])]);
                UpdateCache(retrievedDevices);
                // Paths are copied while still under the lock, so the notification below uses a
                // stable snapshot.
                newOpenedDevices = [.. __DevicePathCache.Values];
            }

            // An array copy is returned, so later rebuilds do not change what callers already
            // hold.
            resultDevices = [.. __DeviceInfoCache.Values];
        }

        // Notify opened devices to other services.
        if (newOpenedDevices != null)
        {
            // Only sent when the cache was rebuilt; Cached requests return the existing cache without
            // notifying.
            __SetupApiService.OnDevicesCached(newOpenedDevices);
        }

        return resultDevices;
    }

    public DeviceId? GetDeviceIdFromId(string id)
    {
        lock (__CacheLock)
        {
            // Short ids are tried before system ids; both maps use the default ordinal,
            // case-sensitive comparer, so "d2" matches but "D2" does not.
            if (__ShortDeviceIDCache.TryGetValue(id, out DeviceId? result))
                return result;

            if (__SystemDeviceIDCache.TryGetValue(id, out result))
                return result;

            return null;
        }
    }

    public string? GetDevicePath(DeviceId deviceId)
    {
        lock (__CacheLock)
        {
            if (__DevicePathCache.TryGetValue(deviceId, out string? result))
                return result;
            return null;
        }
    }

    public DeviceInfo? GetDeviceInfo(DeviceId deviceId)
    {
        lock (__CacheLock)
        {
            if (__DeviceInfoCache.TryGetValue(deviceId, out DeviceInfo? result))
                return result;
            return null;
        }
    }

    private bool IsWinPEBootDevice(IEnumerable<PartitionInfo>? partitions)
    {
        // Returns false when no WinPE boot letter is known or when there are no partitions;
        // otherwise any partition whose letter matches, ignoring case, makes the disk a boot
        // device.
        string? bootDriveLetter = __WinPEService.GetWinPEBootSourceDriveLetter();

        if (bootDriveLetter == null)
        {
            return false;
        }

        if (partitions == null)
        {
            return false;
        }

        return partitions.Any(p => p.Letter.Equals(bootDriveLetter, StringComparison.OrdinalIgnoreCase));
    }

    private string GetShortID(int number)
    {
        return "d" + number.ToString();
    }
    private DeviceInfo? ConvertToDeviceInfo(DevInterfaceInfo deviceInfo, int i)
    {
        if (deviceInfo.DevInfo == null)
        {
            return null;
        }

        string shortID = GetShortID(i);
        var partitions = ToPartitionInfos(deviceInfo.DevInfo.RecognizedPartitions);
        // The lock-service state is adjusted by whether another process is erasing this drive's
        // firmware, as reported by WhenBeingErasedByAnotherProcess.
        LockState deviceLockState = __DeviceLockService.IsLocked(deviceInfo.ToDeviceId())
            .WhenBeingErasedByAnotherProcess(
                __FirmwareErasingDrives.IsBeingErasedByAnotherProcess(deviceInfo.DevInfo.DeviceId));
        bool isBootDevice = deviceInfo.DevInfo.IsSystemDisk || IsWinPEBootDevice(partitions);
        return new DeviceInfo()
        {
            DevicePath = deviceInfo.DevicePath,

            DeviceNumber = deviceInfo.DevInfo.DeviceNumber,
            CliShortId = shortID,
            FriendlyName = deviceInfo.DevInfo.FriendlyName,
            SystemId = deviceInfo.DevInfo.DeviceId,
            IsBoot = isBootDevice,
            SecurityLock = isBootDevice ? SecurityLock.FullySecured : deviceInfo.DevInfo.SecurityLock,
            LockState = deviceLockState,

            SizeInBytes = deviceInfo.DevInfo.SizeInBytes,
            LogicalSectorSize = (int)deviceInfo.DevInfo.BytesPerSector,

            Partitions = partitions,
            Model = deviceInfo.DevInfo.Model,
            Serial = deviceInfo.DevInfo.Serial,
            BusType = deviceInfo.DevInfo.BusType,
            DeviceType = deviceInfo.DevInfo.DeviceType,
            SupportedEraseModes = deviceInfo.DevInfo.SupportedEraseModes ?? FrozenSet<EraseMode>.Empty,
        };
    }

    private bool IsSystemDisk(DevInfo devInfo) =>
        devInfo.IsSystemDisk || IsWinPEBootDevice(ToPartitionInfos(devInfo.RecognizedPartitions));

    /// <summary>
    /// A null partition list yields an empty sequence. The projection is lazy, so every
    /// enumeration, including one of DeviceInfo.Partitions, builds new PartitionInfo objects.
    /// </summary>
    private IEnumerable<PartitionInfo> ToPartitionInfos(IEnumerable<PartInfo>? parts) =>
        (parts ?? Enumerable.Empty<PartInfo>()).Select(p =>
            new PartitionInfo(
                p.DriveLetter,
                p.FileSystem,
                p.StartOffset,
                p.FreeSpace,
                p.TotalSpace,
                p.VolumeName,
                p.PartitionType));
}
