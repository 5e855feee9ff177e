/*
 * Builds the list of present disks in two stages. ListDisks walks the setupapi disk interface set
 * and opens each interface to read its device number, descriptor, geometry and partitions;
 * Enumerate then attaches an identification to each disk and maps it to a DevInfo. Identifications
 * sit in a case-insensitive dictionary keyed by device path, and __Lock is held only for lookups
 * and stores, never while a drive is queried. A cached identity is reused while the device number
 * and size at its path are unchanged. OnDevicesCached and ForgetIdentity prune the cache and the
 * route store.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.ApiModels;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Native;
using SelmeZa.Infrastructure.Native.ATA;
using SelmeZa.Infrastructure.Native.DeviceNodes;
using SelmeZa.Infrastructure.Native.NVMe;
using SelmeZa.Infrastructure.Native.Storage;
using SelmeZa.Infrastructure.Services.Devices;
using SelmeZa.Infrastructure.Services.Devices.Access;
using SelmeZa.Infrastructure.Services.Devices.Erase;

namespace SelmeZa.Infrastructure.Services.Wrappers;

/// <summary>
/// Lists the disks present (setupapi, disk device interface class) with what the storage stack
/// tells of them, and identifies each drive once: its route (native ATA or NVMe, or through a USB
/// bridge), model, serial, security lock and firmware erase modes. Identities are kept per device
/// path until the path goes away or is forgotten, so drives are not sent commands on every round.
/// Where nothing can be enumerated (no setupapi, as under Wine) the list is empty.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class SetupApiService(ILogger<SetupApiService> logger, DriveRouteStore driveRoutes) : ISetupApiService
{
    /// <summary>
    /// Flags for SetupDiGetClassDevs: only devices present now, and the GUID names a device
    /// interface class rather than a setup class.
    /// </summary>
    private const uint DIGCF_PRESENT = 0x00000002;
    private const uint DIGCF_DEVICEINTERFACE = 0x00000010;
    /// <summary>
    /// SetupDiEnumDeviceInterfaces reports this error once the index passes the last interface; any
    /// other error is logged before the loop stops.
    /// </summary>
    private const int ERROR_NO_MORE_ITEMS = 259;

    private readonly Dictionary<string, KnownIdentity> __Identities = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Guards only dictionary access, so Identify, which sends commands to drives, runs without it;
    /// when two rounds identify one path at once, the later store wins.
    /// </summary>
    private readonly Lock __Lock = new();

    /// <summary>
    /// An identification together with the disk facts it was made for; a change of those facts at
    /// the same path means another drive.
    /// </summary>
    private sealed record KnownIdentity(int DeviceNumber, long SizeInBytes, DeviceIdentificationResult Result, DeviceType DeviceType);

    /// <summary>
    /// The basic facts of one present disk, read without sending the drive any command.
    /// </summary>
    private sealed record Disk(string DevicePath, Guid ClassGuid, uint DevInst, string? InstanceId, string? FriendlyName,
        string? HardwareId, int DeviceNumber, StorageDescriptor? Descriptor, long SizeInBytes, uint BytesPerSector,
        IReadOnlyList<PartInfo> Partitions);

    /// <summary>
    /// Every disk is identified again, because nothing is passed as in use.
    /// </summary>
    public IEnumerable<DevInterfaceInfo> GetAllDeviceList() => Enumerate([], reidentify: true);

    /// <summary>
    /// Cached identities are reused for unchanged disks, so only new or changed disks get commands,
    /// and disks listed in ignoreDevices get none.
    /// </summary>
    public IEnumerable<DevInterfaceInfo> QuickGetDeviceList(IReadOnlyCollection<string> ignoreDevices) => Enumerate(ignoreDevices, reidentify: false);

    /// <summary>
    /// Once the entry is gone, the next round of either kind identifies the drive at this path
    /// anew, unless that drive is in use, in which case it gets no identity.
    /// </summary>
    public void ForgetIdentity(string devicePath)
    {
        using (__Lock.EnterScope())
        {
            __Identities.Remove(devicePath);
        }
    }

    public void OnDevicesCached(IReadOnlyCollection<string> devicePaths)
    {
        var present = new HashSet<string>(devicePaths, StringComparer.OrdinalIgnoreCase);
        // The route store is pruned outside __Lock; the count it returns feeds only the debug log.
        var dropped = driveRoutes.ForgetAllExcept(present);
        using (__Lock.EnterScope())
        {
            // ToList copies the stale keys first, because removing from a Dictionary while
            // enumerating its Keys throws.
            foreach (var path in __Identities.Keys.Where(it => !present.Contains(it)).ToList())
                __Identities.Remove(path);
        }

        if (dropped.Count > 0)
            logger.LogDebug("Forgot routes of {Count} drives no longer present", dropped.Count);
    }

    /// <summary>
    /// Drives in the ignore list are in use: they get no command and keep their last identity.
    /// The others are identified when new, changed, or when every drive is to be identified again.
    /// </summary>
    private List<DevInterfaceInfo> Enumerate(IReadOnlyCollection<string> ignoreDevices, bool reidentify)
    {
        List<Disk> disks;
        try
        {
            disks = ListDisks();
        }
        catch (Exception exception)
        {
            // Any failure of the native enumeration gives the caller an empty list instead of an
            // exception.
            logger.LogWarning(exception, "Disk enumeration failed");
            return [];
        }

        // A null ignore list is treated as empty, and paths are matched without regard to case, as
        // in the dictionary.
        var ignored = new HashSet<string>(ignoreDevices ?? [], StringComparer.OrdinalIgnoreCase);
        var result = new List<DevInterfaceInfo>(disks.Count);
        foreach (var disk in disks)
        {
            try
            {
                // An ignored disk gets force false and isInUse true, so it keeps its cached
                // identity, or none, and receives no command. For the others, force follows
                // reidentify.
                var identity = IdentityOf(disk, reidentify && !ignored.Contains(disk.DevicePath), ignored.Contains(disk.DevicePath));
                result.Add(new DevInterfaceInfo(disk.DevicePath, Constants.GUID_DEVINTERFACE_DISK, ToDevInfo(disk, identity)));
            }
            catch (Exception exception)
            {
                // A disk that fails is left out of the result on its own; the other disks are
                // still listed.
                logger.LogWarning(exception, "Can't describe disk {Path}", disk.DevicePath);
            }
        }

        return result;
    }

    private KnownIdentity? IdentityOf(Disk disk, bool force, bool isInUse)
    {
        KnownIdentity? known;
        using (__Lock.EnterScope())
        {
            __Identities.TryGetValue(disk.DevicePath, out known);
        }

        // The same disk means the same device number and the same size at this path. For example,
        // a 500 GB drive swapped for a 1 TB drive on one path fails the size check and is
        // identified anew.
        bool isSameDisk = known is not null && known.DeviceNumber == disk.DeviceNumber && known.SizeInBytes == disk.SizeInBytes;
        // Because && binds tighter than ||, an in-use disk always returns the cached value, which
        // may be null; otherwise the cache is used only when it matches and no refresh is forced.
        if (isInUse || isSameDisk && !force)
            return known;

        var identity = Identify(disk);
        using (__Lock.EnterScope())
        {
            __Identities[disk.DevicePath] = identity;
        }
        return identity;
    }

    /// <summary>
    /// Finds how the drive answers and what it says of itself, then ties the route to the drive's
    /// identity in the route store.
    /// </summary>
    private KnownIdentity Identify(Disk disk)
    {
        // Starts from the storage descriptor, so a drive that answers no identify command still
        // has bus, size, model and serial; FriendlyName stands in for the model when the
        // descriptor has no product.
        var result = new DeviceIdentificationResult();
        var bus = disk.Descriptor?.BusType ?? StorageBusType.Unknown;
        result.Identity.BusType = bus;
        result.Identity.SizeInBytes = disk.SizeInBytes;
        result.Identity.Model = disk.Descriptor?.Product ?? disk.FriendlyName;
        result.Identity.Serial = disk.Descriptor?.Serial;
        // Starts as an empty set, so no erase mode is offered unless an ATA or NVMe identify
        // answers below.
        result.SupportedEraseModes = new HashSet<EraseMode>();

        ATA_IDENTIFY_DEVICE? ata = null;
        byte[]? nvmeIdentify = null;
        switch (bus)
        {
            case StorageBusType.Nvme:
                // The NVMe route is set even when the identify controller query fails; the model
                // and serial then stay as the descriptor gave them.
                if (WinNVMe.TryGetIdentifyController(disk.DeviceNumber, out var controller))
                {
                    nvmeIdentify = controller;
                }
                result.Route = KnownDriveRoute.Nvme();
                break;
            case StorageBusType.Usb:
                // On USB the bridge probe chooses the route and may return ATA or NVMe identify
                // data. With no answer the route stays null, so DeviceTypeOf gives Unknown and no
                // route is remembered.
                if (BridgeProbe.Basic(disk.DeviceNumber, disk.InstanceId, disk.FriendlyName ?? string.Empty, disk.Descriptor?.IsRemovableMedia ?? false) is { } answer)
                {
                    result.Route = answer.Route;
                    ata = answer.Ata;
                    nvmeIdentify = answer.NvmeIdentify;
                }
                break;
            default:
                // Any other bus is tried as ATA, and the SATA route is set only when identify
                // answers.
                if (WinATA.IdentifyDevice(disk.DeviceNumber) is { } identify)
                {
                    ata = identify;
                    result.Route = KnownDriveRoute.Sata();
                }
                break;
        }

        // ATA data takes precedence, and the NVMe branch runs only without an ATA answer. NonEmpty
        // keeps blank drive strings from replacing the descriptor's values.
        if (ata is { } answered)
        {
            result.Identity.Model = NonEmpty(answered.CleanModel()) ?? result.Identity.Model;
            result.Identity.Serial = NonEmpty(answered.CleanSerial()) ?? result.Identity.Serial;
            // Only ATA data sets a security lock here; after an NVMe answer the result keeps its
            // default.
            result.SecurityLock = answered.SecurityLocked() ? SecurityLock.Ata : SecurityLock.None;
            result.SupportedEraseModes = EraseModeAvailabilityService.SataModes(in answered);
        }
        else if (nvmeIdentify is not null && NvmeIdentifyCommand.IsAnswered(nvmeIdentify))
        {
            var info = NvmeIdentifyControllerParser.Parse(nvmeIdentify);
            result.Identity.Model = NonEmpty(info.Model) ?? result.Identity.Model;
            result.Identity.Serial = NonEmpty(info.Serial) ?? result.Identity.Serial;
            result.SupportedEraseModes = EraseModeAvailabilityService.NvmeModes(nvmeIdentify);
        }

        // Example key: Nvme|ModelX|S123|512110190592. A change in any part, size included, gives a
        // new key for the same path.
        result.IdentityKey = $"{result.Identity.BusType}|{result.Identity.Model}|{result.Identity.Serial}|{result.Identity.SizeInBytes}";
        // Begin returns true, along with the key it held before, when this path last belonged to a
        // different identity; here that is only logged.
        if (driveRoutes.Begin(disk.DevicePath, result.IdentityKey, out var previousKey))
        {
            logger.LogInformation("Another drive at {Path}: {Previous} => {Current}", disk.DevicePath, previousKey, result.IdentityKey);
        }

        if (result.Route is { } route)
        {
            // Only a found route is stored, together with the device number and serial as well as
            // the key.
            driveRoutes.RememberRoute(disk.DevicePath, result.IdentityKey, disk.DeviceNumber, result.Identity.Serial, route);
        }

        // The device number and size are kept with the result so IdentityOf can later tell whether
        // the same disk is still at this path.
        return new KnownIdentity(disk.DeviceNumber, disk.SizeInBytes, result, DeviceTypeOf(result.Route, ata));
    }

    private static DevInfo ToDevInfo(Disk disk, KnownIdentity? known)
    {
        var identity = known?.Result;
        // The system root without its trailing backslash, so C:\ becomes C:, which matches the
        // drive letters of the partitions.
        var systemLetter = Path.GetPathRoot(Environment.SystemDirectory)?.TrimEnd('\\');
        // A disk with no identity yet gets the descriptor's model and serial, no security lock, an
        // Unknown device type and null erase modes. BusType is always the descriptor's, even when
        // a USB bridge exposes an ATA or NVMe drive.
        return new DevInfo
        {
            ClassGuid = disk.ClassGuid,
            FriendlyName = disk.FriendlyName ?? identity?.Identity.Model,
            HardwareId = disk.HardwareId,
            DeviceId = disk.InstanceId,
            DevInst = (int)disk.DevInst,
            SizeInBytes = disk.SizeInBytes,
            BytesPerSector = disk.BytesPerSector,
            RecognizedPartitions = disk.Partitions,
            IsSystemDisk = !string.IsNullOrEmpty(systemLetter)
                           && disk.Partitions.Any(it => string.Equals(it.DriveLetter, systemLetter, StringComparison.OrdinalIgnoreCase)),
            SecurityLock = identity?.SecurityLock ?? SecurityLock.None,
            Model = identity?.Identity.Model ?? disk.Descriptor?.Product ?? disk.FriendlyName,
            Serial = identity?.Identity.Serial ?? disk.Descriptor?.Serial,
            BusType = disk.Descriptor?.BusType ?? StorageBusType.Unknown,
            DeviceType = known?.DeviceType ?? DeviceType.Unknown,
            DeviceNumber = disk.DeviceNumber,
            SupportedEraseModes = identity?.SupportedEraseModes,
        };
    }

    /// <summary>
    /// NVMe by route; an ATA drive is an SSD or a hard disk by its reported rotation rate.
    /// </summary>
    private static DeviceType DeviceTypeOf(KnownDriveRoute? route, ATA_IDENTIFY_DEVICE? ata)
    {
        // No route means no drive answered, so the type stays Unknown.
        if (route is null)
            return DeviceType.Unknown;
        if (route.DeviceType == DeviceType.Nvme)
            return DeviceType.Nvme;
        // An ATA drive that does not report solid state counts as an HDD. SATA is also the
        // fallback when a non-NVMe route came without ATA data, as a USB bridge may return.
        return ata is { } identify && !identify.IsSolidState() ? DeviceType.Hdd : DeviceType.Sata;
    }

    /// <summary>
    /// Whitespace-only text counts as missing, and other text is returned trimmed, so "  ST1000  "
    /// gives "ST1000".
    /// </summary>
    private static string? NonEmpty(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    #region setupapi

    /// <summary>
    /// setupapi expects cbSize to be set from Marshal.SizeOf before each call; the size differs
    /// between 32-bit and 64-bit processes because of the IntPtr field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct SP_DEVICE_INTERFACE_DATA
    {
        public uint cbSize;
        public Guid InterfaceClassGuid;
        public uint Flags;
        public IntPtr Reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct SP_DEVINFO_DATA
    {
        public uint cbSize;
        public Guid ClassGuid;
        public uint DevInst;
        public IntPtr Reserved;
    }

    /// <summary>
    /// ListDisks uses these in order: get the set, enumerate interfaces by index, read each
    /// interface's detail and registry properties, then destroy the set.
    /// </summary>
    [DllImport("setupapi.dll", EntryPoint = "SetupDiGetClassDevsW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr SetupDiGetClassDevs(in Guid classGuid, string? enumerator, IntPtr parent, uint flags);

    [DllImport("setupapi.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, in Guid interfaceClassGuid,
        uint memberIndex, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData);

    [DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceInterfaceDetailW", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData,
        IntPtr deviceInterfaceDetailData, uint deviceInterfaceDetailDataSize, out uint requiredSize, ref SP_DEVINFO_DATA deviceInfoData);

    [DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceRegistryPropertyW", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, uint property,
        out uint propertyRegDataType, byte[]? propertyBuffer, uint propertyBufferSize, out uint requiredSize);

    [DllImport("setupapi.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

    private List<Disk> ListDisks()
    {
        var disks = new List<Disk>();
        var diskClass = Constants.GUID_DEVINTERFACE_DISK;
        var set = SetupDiGetClassDevs(in diskClass, null, IntPtr.Zero, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);
        // A failed SetupDiGetClassDevs returns INVALID_HANDLE_VALUE; that and zero both give an
        // empty list with nothing to destroy.
        if (set == IntPtr.Zero || set == Constants.INVALID_HANDLE_VALUE)
            return disks;

        try
        {
            // The index counts up from zero until enumeration fails. An interface whose path or
            // facts can't be read is skipped without ending the loop.
            for (uint index = 0; ; index++)
            {
                // A fresh structure is made for each index, with cbSize set every time.
                var interfaceData = new SP_DEVICE_INTERFACE_DATA { cbSize = (uint)Marshal.SizeOf<SP_DEVICE_INTERFACE_DATA>() };
                if (!SetupDiEnumDeviceInterfaces(set, IntPtr.Zero, in diskClass, index, ref interfaceData))
                {
                    int error = Marshal.GetLastWin32Error();
                    if (error != ERROR_NO_MORE_ITEMS)
                        logger.LogDebug("Disk interface enumeration stopped at {Index}, Win32 error {Error}", index, error);
                    break;
                }

                var devInfoData = new SP_DEVINFO_DATA { cbSize = (uint)Marshal.SizeOf<SP_DEVINFO_DATA>() };
                if (GetDevicePath(set, ref interfaceData, ref devInfoData) is not { } devicePath)
                    continue;

                if (Describe(set, ref devInfoData, devicePath) is { } disk)
                    disks.Add(disk);
            }
        }
        finally
        {
            // The set is destroyed in finally, so an exception from Describe still frees it on its
            // way to Enumerate.
            SetupDiDestroyDeviceInfoList(set);
        }

        return disks;
    }

    private static string? GetDevicePath(IntPtr set, ref SP_DEVICE_INTERFACE_DATA interfaceData, ref SP_DEVINFO_DATA devInfoData)
    {
        // This first call passes no buffer and only asks for the required size, so its failure is
        // expected and ignored.
        SetupDiGetDeviceInterfaceDetail(set, ref interfaceData, IntPtr.Zero, 0, out uint required, ref devInfoData);
        if (required == 0)
            return null;

        // Unmanaged memory is used because the structure ends in a variable-length path string.
        var detail = Marshal.AllocHGlobal((int)required);
        try
        {
            // SP_DEVICE_INTERFACE_DETAIL_DATA_W: cbSize counts the DWORD and the first character,
            // padded to the structure's alignment.
            Marshal.WriteInt32(detail, IntPtr.Size == 8 ? 8 : 6);
            if (!SetupDiGetDeviceInterfaceDetail(set, ref interfaceData, detail, required, out _, ref devInfoData))
                return null;
            // The null-terminated path starts right after the 4-byte cbSize field.
            return Marshal.PtrToStringUni(detail + 4);
        }
        finally
        {
            Marshal.FreeHGlobal(detail);
        }
    }

    /// <summary>
    /// The storage stack's facts of one disk interface; null when it is no disk that has a number.
    /// </summary>
    private Disk? Describe(IntPtr set, ref SP_DEVINFO_DATA devInfoData, string devicePath)
    {
        // The handle is opened for queries only; a zero handle means the interface couldn't be
        // opened, and that disk is skipped.
        var handle = WinApi.GetQueryIoCtrlHandle(devicePath);
        if (handle == IntPtr.Zero)
        {
            logger.LogDebug("Can't open {Path}, Win32 error {Error}", devicePath, Marshal.GetLastWin32Error());
            return null;
        }

        try
        {
            // An interface that reports no device number is not listed.
            if (!WinStorageDevice.TryGetDeviceNumber(handle, out int deviceNumber))
                return null;

            var descriptor = WinStorageDevice.TryGetDescriptor(handle);
            // Without geometry, size and sector size are 0, and IdentityOf later compares sizes
            // against that 0.
            bool hasGeometry = WinStorageDevice.TryGetGeometry(handle, out var geometry);
            // The instance id stays null when it can't be read, but the disk is still listed.
            WinDeviceNode.TryGetDeviceId(devInfoData.DevInst, out var instanceId);
            return new Disk(
                devicePath,
                devInfoData.ClassGuid,
                devInfoData.DevInst,
                instanceId,
                GetStringProperty(set, ref devInfoData, Constants.SPDRP_FRIENDLYNAME),
                GetStringProperty(set, ref devInfoData, Constants.SPDRP_HARDWAREID),
                deviceNumber,
                descriptor,
                hasGeometry ? geometry.DiskSize : 0,
                hasGeometry ? geometry.Geometry.BytesPerSector : 0,
                WinDiskLayout.GetPartitions(handle, deviceNumber));
        }
        finally
        {
            WinApi.SafeCloseHandle(handle);
        }
    }

    private static string? GetStringProperty(IntPtr set, ref SP_DEVINFO_DATA devInfoData, uint property)
    {
        // This first call reports the buffer size needed in bytes; 0 means the property is absent.
        SetupDiGetDeviceRegistryProperty(set, ref devInfoData, property, out _, null, 0, out uint required);
        if (required == 0)
            return null;

        var buffer = new byte[required];
        if (!SetupDiGetDeviceRegistryProperty(set, ref devInfoData, property, out _, buffer, required, out _))
            return null;

        // REG_SZ or the first string of a REG_MULTI_SZ
        var text = System.Text.Encoding.Unicode.GetString(buffer);
        // Cutting at the first NUL drops the terminator and, for REG_MULTI_SZ, every later string,
        // so "A\0B\0\0" gives "A".
        int end = text.IndexOf('\0');
        text = end < 0 ? text : text[..end];
        // An empty first string counts as no value.
        return text.Length > 0 ? text : null;
    }

    #endregion
}
