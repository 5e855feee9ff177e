/*
 * Supplies storage devices from two sources, cached real drives followed by emulators, and
 * resolves ids into device info or openable disks. Lookups try the cache first. On a miss they run
 * a quick enumeration, discard its list and ask the cache again before throwing
 * DeviceNotFoundException. Emulator ids go to the emulator service instead. Real disks are built
 * from the services injected here, plus the path from the cache and the identity from the id.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common;
using SelmeZa.Common.Emulators;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Infrastructure.Services.Devices;
using SelmeZa.Domain.Entities.Snapshots;
using SelmeZa.Infrastructure.Native.USB;

namespace SelmeZa.Infrastructure.Services.Wrappers;

public class DeviceService :
    IDeviceService
{
    private readonly IDeviceOperation __DeviceOperation;
    private readonly IEmulatorService __EmulatorService;
    private readonly IDeviceLockService __DeviceLockService;
    private readonly IDeviceMountService __DeviceMountService;
    private readonly IDeviceCacherService __DevicesServiceCache;
    private readonly IUnreadableDrives __UnreadableDrives;
    private readonly ILogger<SelmeZa.Infrastructure.Services.Devices.Disk> __DiskLogger;

    public DeviceService(
        IDeviceOperation deviceOperation,
        IEmulatorService emulatorService,
        IDeviceLockService deviceLockService,
        IDeviceMountService deviceMountService,
        IDeviceCacherService devicesServiceCache,
        IUnreadableDrives unreadableDrives,
        ILogger<SelmeZa.Infrastructure.Services.Devices.Disk> diskLogger)
    {
        __DeviceOperation = deviceOperation;
        __EmulatorService = emulatorService;
        __DeviceLockService = deviceLockService;
        __DeviceMountService = deviceMountService;
        __DevicesServiceCache = devicesServiceCache;
        __UnreadableDrives = unreadableDrives;
        __DiskLogger = diskLogger;
    }

    //IDeviceService
    public IEnumerable<DeviceInfo> GetDevices(GetDevicesRequest request)
    {
        // This is an iterator, so nothing is queried until the caller enumerates. Real devices
        // always come before emulators, and the emulator list ignores the request kind.
        foreach (var realDevice in __DevicesServiceCache.GetDevices(request))
            yield return realDevice;

        foreach (var emulator in __EmulatorService.GetDevices())
            yield return emulator;
    }

    private SelmeZa.Common.Interfaces.DataSource.IDevice GetDisk(string devicePath, DeviceId deviceId, OpenMode openMode)
    {
        // The size stored in the id is passed as the known size, together with the path taken from
        // the cache.
        return new SelmeZa.Infrastructure.Services.Devices.Disk(
            __DeviceOperation,
            __DeviceLockService,
            __DeviceMountService,
            __UnreadableDrives,
            __DiskLogger,
            devicePath,
            openMode,
            deviceId.Model,
            deviceId.Serial,
            knownSizeInBytes: deviceId.Size);
    }

    private string DriveNotFoundMessage(string drive)
        => Str.Get("Drive_Not_Found", drive);


    public SelmeZa.Common.Interfaces.DataSource.IDevice GetDisk(DeviceId deviceId, OpenMode openMode)
    {
        // An emulator id whose disk the emulator service cannot supply falls through to the
        // real-device cache lookup.
        if (deviceId.IsEmulator)
        {
            var emulatorDisk = __EmulatorService.GetDisk(deviceId);
            if (emulatorDisk != null)
                return emulatorDisk;
        }

        var devicePath = __DevicesServiceCache.GetDevicePath(deviceId);
        if (devicePath == null)
        {
            // Enumerates once with the quick request and then retries the cache; a second miss
            // throws with the model in the message.
            GetDevices(GetDevicesRequest.QuickRequest).ToList();
            devicePath = __DevicesServiceCache.GetDevicePath(deviceId);
        }

        if (devicePath == null)
            throw new DeviceNotFoundException(DriveNotFoundMessage(deviceId.Model));

        return GetDisk(devicePath, deviceId, openMode);
    }

    public SelmeZa.Common.Entities.DeviceId GetDeviceIdFromId(string id)
    {
        // The message is built up front because both the not-found throw and the catch below use
        // it.
        var notFoundMessage = DriveNotFoundMessage(id);

        try
        {
            // Ids beginning with 'e' are routed to the emulator service and never touch the cache.
            if (id.StartsWith('e'))
            {
                return __EmulatorService.GetDeviceIdFromId(id);
            }

            var deviceId = __DevicesServiceCache.GetDeviceIdFromId(id);
            if (deviceId == null)
            {
                GetDevices(GetDevicesRequest.QuickRequest).ToList();
                deviceId = __DevicesServiceCache.GetDeviceIdFromId(id);
            }

            if (deviceId != null)
            {
                return deviceId;
            }

            throw new DeviceNotFoundException(notFoundMessage);
        }
        catch (InvalidOperationException)
        {
            // An InvalidOperationException from either lookup is reported as the same not-found
            // error.
            throw new DeviceNotFoundException(notFoundMessage);
        }
    }

    public DeviceInfo GetDeviceInfo(DeviceId deviceId, GetDevicesRequest request = GetDevicesRequest.QuickRequest)
    {
        if (deviceId.IsEmulator)
        {
            return __EmulatorService.GetEmulatorInfo(deviceId);
        }

        // The cached info read here is kept only when request is Cached. With the default quick
        // request, the method always enumerates and then reads the cache again.
        var deviceInfo = __DevicesServiceCache.GetDeviceInfo(deviceId);
        // Any request except Cached forces a re-enumeration before reading, so Cached is the
        // only path with no device query.
        if (request != GetDevicesRequest.Cached)
        {
            GetDevices(request).ToList();
            deviceInfo = __DevicesServiceCache.GetDeviceInfo(deviceId);
        }

        if (deviceInfo == null)
            throw new DeviceNotFoundException(DriveNotFoundMessage(deviceId.Model));

        return deviceInfo;
    }

    /// <summary>
    /// Names that are not a DeviceId give the lowercased Unknown name, and emulators get an emu_
    /// prefix, so an emulated USB drive yields emu_usb. The lookup uses GetDeviceInfo's default
    /// quick request, so it enumerates and can throw DeviceNotFoundException.
    /// </summary>
    public string GetDeviceBusTypeByNameId(NameId namedId)
    {
        var deviceId = namedId as DeviceId;
        if (deviceId == null)
        {
            return StorageBusType.Unknown.ToString().ToLowerInvariant();
        }

        var deviceInfo = GetDeviceInfo(deviceId);
        var busType = deviceInfo.BusType.ToString().ToLowerInvariant() ?? StorageBusType.Unknown.ToString().ToLowerInvariant();
        return deviceId.IsEmulator ? $"emu_{busType}" : busType;
    }

    /// <summary>
    /// Windows only. Returns null for non-USB drives or when the native lookup by system id fails,
    /// and otherwise converts the native info into a bridge.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public DriveUsbBridge? GetUsbBridge(DeviceInfo deviceInfo)
    {
        if (deviceInfo.BusType != StorageBusType.Usb
            || !WinUsb.TryGetUsbDeviceInfo(deviceInfo.SystemId, out var info))
            return null;

        return SelmeZa.Infrastructure.Services.Devices.Snapshots.DriveStateReader.ToBridge(info);
    }
}
