using Microsoft.Extensions.Logging;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.Snapshots;
using SelmeZa.Infrastructure.Native.ATA;
using SelmeZa.Infrastructure.Native.ATA.SMART;
using SelmeZa.Infrastructure.Native.NVMe;
using SelmeZa.Infrastructure.Native.USB;
using SelmeZa.Infrastructure.Services.Devices.Access;
using SelmeZa.Infrastructure.Services.Devices.Snapshots;
using SelmeZa.Infrastructure.Native.Storage;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;

namespace SelmeZa.Infrastructure.Services.Devices.Details;

/// <summary>
/// Reports the details of a drive attached over USB. When the bridge passes NVMe commands
/// through, the NVMe identify and health data are read; otherwise a drive that is not NVMe is
/// read over ATA. The USB link, location and bridge come from the hub the device hangs on.
/// </summary>
[SupportedOSPlatform("windows")]
public class UsbDeviceDetailsProvider : IDeviceDetailsProvider
{
    // Driver service names that identify the USB transport.
    private const string UASP_SERVICE = "UASPStor";
    private const string BULK_ONLY_SERVICE = "USBSTOR";
    private const uint BRIDGED_NAMESPACE_ID = 1;

    private readonly ILogger __Logger;
    private readonly AtaSmartService __SmartService;
    private readonly AtaMaxAddressService __MaxAddressService;
    private readonly DriveAccess __DriveAccess;
    private readonly AtaHealthLogService __HealthLogService;
    
    public UsbDeviceDetailsProvider(
        ILogger<UsbDeviceDetailsProvider> logger,
        AtaSmartService smartService,
        AtaMaxAddressService maxAddressService,
        DriveAccess driveAccess,
        AtaHealthLogService healthLogService)
    {
        __HealthLogService = healthLogService;
        __Logger = logger;
        __SmartService = smartService;
        __MaxAddressService = maxAddressService;
        __DriveAccess = driveAccess;
    }

    public bool CanHandle(StorageBusType busType)
        => busType == StorageBusType.Usb;

    public DeviceDetails GetDetails(DeviceInfo deviceInfo, CancellationToken token)
    {
        // A negative device number means no disk handle can be opened, so nothing below is read.
        var driveId = deviceInfo.DeviceNumber;
        if (driveId < 0)
            return DeviceDetails.Unavailable(LimitationReason.UsbBridgeWithoutPassthrough);
        token.ThrowIfCancellationRequested();

        var observedAt = DateTime.UtcNow;

        // The USB device is looked up once and shared by the topology, bridge and link readings
        // below.
        UsbDeviceInfo? usb = WinUsb.TryGetUsbDeviceInfo(deviceInfo.SystemId, out var usbDevice) ? usbDevice : null;
        var nvmeDrive = __DriveAccess.OpenNvme(deviceInfo);
        byte[]? identifyController = null;
        var nvmeController = nvmeDrive != null && nvmeDrive.TryGetIdentifyController(out identifyController)
            ? NvmeIdentifyControllerParser.Parse(identifyController)
            : null;
        token.ThrowIfCancellationRequested();

        // Pass-through is proven only by a parsed identify controller; a bridge that opens but
        // answers nothing counts as no pass-through.
        var passesNvmeThrough = nvmeController != null;
        var (namespaceInfo, namespaceData) = passesNvmeThrough ? ReadNamespace(nvmeDrive) : (null, null);
        token.ThrowIfCancellationRequested();

        var (link, location, bridge, usbStorage) = ReadTopology(deviceInfo, usb, passesNvmeThrough);
        // An NVMe drive is also recognised by bridge IDs or name when commands do not pass
        // through, which keeps it off the ATA path.
        var isNvmeDevice = passesNvmeThrough || (bridge?.IsNvmeDrive ?? false);
        if (!passesNvmeThrough && isNvmeDevice)
            __Logger.LogInformation(
                "USB bridge of {Model} does not pass NVMe commands through",
                deviceInfo.Model);
        token.ThrowIfCancellationRequested();

        byte[]? log = null;
        var nvmeHealth = passesNvmeThrough ? ReadNvmeHealth(nvmeDrive, out log) : null;
        token.ThrowIfCancellationRequested();
        // ATA is tried only for drives not judged NVMe; an NVMe drive behind a blocking bridge
        // gets neither NVMe nor ATA data.
        var ataDrive = isNvmeDevice ? null : __DriveAccess.OpenAta(deviceInfo);
        var ataPassport = ataDrive?.Passport;

        token.ThrowIfCancellationRequested();
        var smartReading = ataDrive is not null
            ? __SmartService.ReadSmart(ataDrive)
            : null;

        var smartAttributes = AtaDeviceDetailsProvider.ToAttributes(smartReading);

        token.ThrowIfCancellationRequested();
        var capacityLimit = ataDrive is not null
            ? __MaxAddressService.GetCapacityLimitInfo(ataDrive)
            : null;

        // The sector format is flagged as bridge-reported when the drive is NVMe but its namespace
        // could not be read, so the sizes come from the disk stack alone.
        var sectorFormat = ReadSectorFormat(driveId, isNvmeDevice && !passesNvmeThrough, namespaceInfo, namespaceData);
        var ataInfo = ataPassport is { } passport
            ? AtaDriveInfoParser.Parse(passport.Identify)
            : null;

        var ataLogs = ataDrive != null ? __HealthLogService.Read(ataDrive) : null;
        var bridgeState = DriveStateReader.ToBridge(usb);
        // Only one reading is built: NVMe when commands pass through, ATA otherwise, even when the
        // ATA drive could not be opened.
        var reading = passesNvmeThrough
            ? DriveStateReader.FromNvme(deviceInfo, observedAt, nvmeController, null, log, bridgeState)
            : DriveStateReader.FromAta(deviceInfo, observedAt, bridgeState, ataPassport, smartReading, ataLogs, null);

        // Details count as fully available only with NVMe pass-through; every ATA or blocked path
        // is degraded.
        return new DeviceDetails
        {
            Availability = passesNvmeThrough
                ? DetailsAvailability.Full
                : DetailsAvailability.Limited,
            LimitationReason = GetLimitationReason(passesNvmeThrough, isNvmeDevice),
            IsNvmeDevice = isNvmeDevice,
            NvmeController = nvmeController,
            NvmeNamespaces = namespaceInfo is null ? [] : [namespaceInfo],
            NvmeIdentify = passesNvmeThrough ? new NvmeIdentifyData
            {
                Controller = identifyController,
                Namespaces = namespaceData is null ? [] : [namespaceData]
            } : null,
            Health = nvmeHealth,
            NvmeSmartAttributes = NvmeSmartAttributeCatalog.Build(nvmeHealth),
            SectorFormat = sectorFormat,
            Link = link,
            Location = location,
            UsbBridge = isNvmeDevice ? bridge : null,
            Usb = usbStorage,
            SmartAttributes = smartAttributes,
            AtaCapacityLimit = capacityLimit is null
                ? null
                : AtaCapacityLimitInfo.Create(
                    capacityLimit.CurrentMaxLba,
                    deviceInfo.SizeInBytes,
                    capacityLimit.NativeMaxLba,
                    capacityLimit.DcoMaxLba,
                    capacityLimit.AccessibleMaxLba,
                    sectorFormat?.LogicalSectorSize ?? 0),
            IsSecurityFrozen = ataInfo?.IsSecurityFrozen ?? false,
            IsSecurityLocked = ataInfo?.IsSecurityLocked ?? false,
            Ata = ataInfo,
            AtaIdentify = ataPassport?.Raw,
            AtaPowerOnHours = smartReading?.PowerOnHours,
            AtaHostWrittenBytes = smartReading?.HostWrittenBytes,
            AtaHostReadBytes = smartReading?.HostReadBytes,
            AtaLogs = ataLogs,
            Reading = DriveStateReader.WithUsbState(reading, usbStorage)
        };
    }

    /// <summary>
    /// Reads the NVMe SMART / Health log page through the passed-through path and returns the
    /// parsed health info. Returns <c>null</c> when the log is unreadable.
    /// </summary>
    private static NvmeHealthInfo? ReadNvmeHealth(NvmeDrive drive, out byte[]? log)
    {
        if (!drive.TryGetSmartLog(out log))
        {
            // The log is cleared so a partial buffer from a failed read never reaches the caller.
            log = null;
            return null;
        }

        return NvmeSmartLogParser.TryParse(log);
    }

    private static (NvmeNamespaceInfo? Info, NvmeIdentifyNamespaceData? Data) ReadNamespace(NvmeDrive? drive)
    {
        // The bridge exposes a single namespace, read as ID 1.
        if (!drive.TryGetIdentifyNamespace(BRIDGED_NAMESPACE_ID, out var nsRaw))
            return (null, null);

        // A namespace reporting no LBAs is treated as absent, so its identify data is not returned
        // either.
        var info = NvmeIdentifyNamespaceParser.Parse(nsRaw, BRIDGED_NAMESPACE_ID);
        // Treat a zero-size namespace as none
        if (info.SizeInLbas <= 0)
            return (null, null);

        return (info, new NvmeIdentifyNamespaceData(BRIDGED_NAMESPACE_ID, nsRaw));
    }

    /// <summary>
    /// No limitation when NVMe commands pass through; a drive that is not NVMe is limited by the
    /// USB transport, and an NVMe drive behind a bridge without pass-through misses the capabilities.
    /// </summary>
    private static LimitationReason GetLimitationReason(bool passesNvmeThrough, bool isNvmeDevice)
    {
        if (passesNvmeThrough) return LimitationReason.None;
        if (!isNvmeDevice) return LimitationReason.NotNvmeDevice;
        return LimitationReason.UsbBridgeWithoutPassthrough;
    }

    private static SectorFormatInfo? ReadSectorFormat(
        int driveId, bool isReportedByBridge, NvmeNamespaceInfo? nvmeNamespace, NvmeIdentifyNamespaceData? namespaceData)
    {
        // A failed query leaves the sizes at zero; zero logical size with no namespace size means
        // no format is reported.
        WinStorageAlignment.TryGetSectorSizes(driveId, out var logical, out var physical);
        // If the NVMe namespace was read, its sector size takes precedence.
        if (nvmeNamespace?.LogicalSectorSize > 0)
            logical = nvmeNamespace.LogicalSectorSize;
        if (logical == 0)
            return null;

        // A missing physical size falls back to the logical one, e.g. 512 logical and 0 physical
        // gives 512 for both.
        return new SectorFormatInfo
        {
            LogicalSectorSize = logical,
            PhysicalSectorSize = physical == 0 ? logical : physical,
            Supports4KFormat = namespaceData != null && NvmeIdentifyNamespaceParser.Supports4KFormat(namespaceData.Data),
            IsReportedByBridge = isReportedByBridge
        };
    }

    /// <summary>
    /// Link speed, location in the hub tree, bridge and USB storage details of the device.
    /// </summary>
    private (LinkInfo Link, DeviceLocation Location, UsbBridgeInfo? Bridge, UsbStorageInfo? Usb) ReadTopology(
            DeviceInfo deviceInfo, UsbDeviceInfo? usbDevice, bool passesNvmeThrough)
    {
        // Without a USB device nothing about the port or bridge can be read, so every field is
        // unknown.
        if (usbDevice is not { } usb)
        {
            __Logger.LogInformation("USB topology is not available for {Model}", deviceInfo.Model);
            return (LinkInfo.Unknown, DeviceLocation.Unknown, null, null);
        }

        // One port reading serves both the link and the USB storage details.
        var port = WinUsbHub.TryReadPort(usb.HubDeviceId, usb.PortNumber);
        var link = ToLink(port);
        var location = ToLocation(usb);
        // The bridge is built for any USB device here; the caller keeps it only for NVMe drives.
        var bridge = new UsbBridgeInfo
        {
            VendorId = usb.VendorId,
            ProductId = usb.ProductId,
            Name = UsbBridgeCatalog.GetName(usb.VendorId, usb.ProductId),
            SupportsNvmePassthrough = passesNvmeThrough,
            IsNvmeDrive = passesNvmeThrough || IsNvmeDrive(deviceInfo, usb.VendorId, usb.ProductId)
        };
        var usbStorage = ReadUsbStorage(deviceInfo, usb, port);
        return (link, location, bridge, usbStorage);
    }

    /// <summary>
    /// Whether the drive behind this bridge is an NVMe drive, judged by the bridge's IDs or by
    /// the drive's name.
    /// </summary>
    internal static bool IsNvmeDrive(DeviceInfo deviceInfo, ushort vendorId, ushort productId)
        => UsbBridgeCatalog.IsLikelyNvmeBridge(vendorId, productId)
            || UsbPassthroughPolicy.IsNamedNvme(deviceInfo.Model, deviceInfo.FriendlyName);

    /// <summary>
    /// Link speed, location and known bridge of the device, without reading the drive itself.
    /// </summary>
    public (LinkInfo Link, DeviceLocation Location, UsbBridgeInfo? Bridge) ReadConnection(DeviceInfo deviceInfo)
    {
        if (!WinUsb.TryGetUsbDeviceInfo(deviceInfo.SystemId, out var usb))
            return (LinkInfo.Unknown, DeviceLocation.Unknown, null);

        // Only the speed is read here, a lighter query than the full port reading used for
        // details.
        var port = WinUsbHub.TryReadSpeed(usb.HubDeviceId, usb.PortNumber);
        var link = port is null ? LinkInfo.Unknown : ToLink(port);
        return (link, ToLocation(usb), ToKnownBridge(usb));
    }

    /// <summary>
    /// Identifies the bridge by its vendor and product ID; an unknown bridge gives <c>null</c>.
    /// </summary>
    private static UsbBridgeInfo? ToKnownBridge(UsbDeviceInfo usb)
    {
        if (!UsbBridgeCatalog.IsKnownBridge(usb.VendorId, usb.ProductId))
            return null;

        // A catalogued bridge is reported without probing, so pass-through and NVMe are both left
        // false.
        return new UsbBridgeInfo
        {
            VendorId = usb.VendorId,
            ProductId = usb.ProductId,
            Name = UsbBridgeCatalog.GetName(usb.VendorId, usb.ProductId),
            SupportsNvmePassthrough = false,
            IsNvmeDrive = false
        };
    }

    private static LinkInfo ToLink(UsbPortReading? port) => new()
    {
        Kind = LinkKind.Usb,
        UsbSpeedDescription = WinUsbHub.DescribeSpeed(port?.CurrentSpeed ?? UsbSpeed.Unknown)
    };

    private static DeviceLocation ToLocation(UsbDeviceInfo usb) => new()
    {
        Kind = LocationKind.Usb,
        HardwareId = usb.HardwareId,
        PortNumber = usb.PortNumber
    };

    /// <summary>
    /// Reads the USB storage details with a fresh reading of the hub port.
    /// </summary>
    internal static UsbStorageInfo ReadUsbStorage(DeviceInfo deviceInfo, UsbDeviceInfo usb)
        => ReadUsbStorage(deviceInfo, usb, WinUsbHub.TryReadPort(usb.HubDeviceId, usb.PortNumber));

    /// <summary>
    /// Builds the USB storage details from one port reading and the disk's own SCSI and storage queries.
    /// </summary>
    private static UsbStorageInfo ReadUsbStorage(DeviceInfo deviceInfo, UsbDeviceInfo usb, UsbPortReading? port)
    {
        WinStorageDevice.TryGetInquiry(deviceInfo.DeviceNumber, out var vendor, out var product, out var revision);

        var isWriteCacheEnabled = WinUsb.IsWriteCacheEnabled(deviceInfo.SystemId);
        // An offline disk does not report write protection.
        var isWriteProtected = ReadWriteProtection(WinStorageDevice.IsOffline(deviceInfo.DeviceNumber),
            () => WinStorageDevice.IsWriteProtected(deviceInfo.DeviceNumber));
        var isTrimEnabled = WinStorageDevice.IsTrimEnabled(deviceInfo.DeviceNumber);
        var isRemovableMedia = WinStorageDevice.GetRemovableMedia(deviceInfo.DeviceNumber);
        return CreateUsbStorage(usb, port, new UsbDiskReading
        {
            ScsiVendor = vendor,
            ScsiProduct = product,
            ScsiRevision = revision,
            IsWriteCacheEnabled = isWriteCacheEnabled,
            IsWriteProtected = isWriteProtected,
            IsTrimEnabled = isTrimEnabled,
            IsRemovableMedia = isRemovableMedia
        });
    }

    /// <summary>
    /// The attribute is unreported for an offline disk, so the answer is left unknown there
    /// rather than pinned to false.
    /// </summary>
    internal static bool? ReadWriteProtection(bool? isOffline, Func<bool?> isWriteProtected)
        => isOffline == true ? null : isWriteProtected();

    private static readonly Regex HubNumberRegex = new(@"Hub_#(?<hub>\d+)", RegexOptions.Compiled);

    /// <summary>Separated from the device IOCTL so it is testable without one.</summary>
    internal static UsbStorageInfo CreateUsbStorage(
        UsbDeviceInfo usb, UsbPortReading? port, UsbDiskReading disk)
    {
        // A missing location string matches nothing and leaves the hub number at 0.
        var hubMatch = HubNumberRegex.Match(usb.LocationInfo ?? string.Empty);

        var storage = new UsbStorageInfo
        {
            VendorId = usb.VendorId,
            ProductId = usb.ProductId,
            IsKnownBridge = UsbBridgeCatalog.IsKnownBridge(usb.VendorId, usb.ProductId),
            BridgeName = UsbBridgeCatalog.IsKnownBridge(usb.VendorId, usb.ProductId)
                ? UsbBridgeCatalog.GetName(usb.VendorId, usb.ProductId)
                : null,
            UsbVersion = port?.UsbVersion ?? 0,
            DeviceRelease = port?.DeviceRelease ?? 0,
            CurrentSpeed = port?.CurrentSpeed ?? UsbSpeed.Unknown,
            MaxSpeed = port?.MaxSpeed ?? UsbSpeed.Unknown,
            MaxPowerMilliamps = port?.MaxPowerMilliamps ?? 0,
            Transport = usb.Service switch
            {
                { } service when service.Equals(UASP_SERVICE, StringComparison.OrdinalIgnoreCase) => UsbTransport.Uasp,
                { } service when service.Equals(BULK_ONLY_SERVICE, StringComparison.OrdinalIgnoreCase) => UsbTransport.BulkOnly,
                _ => UsbTransport.Unknown
            },
            CommandSetCode = port?.CommandSetCode ?? -1,
            HubNumber = hubMatch.Success ? int.Parse(hubMatch.Groups["hub"].Value) : 0,
            PortNumber = usb.PortNumber,
            ScsiVendor = disk.ScsiVendor,
            ScsiProduct = disk.ScsiProduct,
            ScsiRevision = disk.ScsiRevision,
            IsWriteCacheEnabled = disk.IsWriteCacheEnabled,
            IsWriteProtected = disk.IsWriteProtected,
            IsRemovableMedia = disk.IsRemovableMedia,
            SupportsUnmap = disk.IsTrimEnabled ?? false
        };

        return storage;
    }
}
