/*
 * Collects NVMe controller, namespace, SMART health, feature, sector-format and PCIe link data for
 * one physical drive into a single DeviceDetails result. GetDetails opens the drive once. The
 * parsed Identify Controller record then supplies the namespace count for ReadNamespaces and the
 * capability bits for ReadFeatures, and the same handle also serves the SMART log read.
 * ReadTopology looks up the PCI location by system id and is shared with ReadConnection, which
 * opens no drive. When pass-through is missing, or there is neither a controller record nor a PCIe
 * location, the result is Unavailable with IdentifyNotSupported so the caller can fall back.
 */
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Infrastructure.Native.NVMe;
using SelmeZa.Infrastructure.Native.PCI;
using SelmeZa.Infrastructure.Native.Storage;
using SelmeZa.Infrastructure.Services.Devices.Access;
using SelmeZa.Infrastructure.Services.Devices.Snapshots;

namespace SelmeZa.Infrastructure.Services.Devices.Details;

/// <summary>
/// Reads pass-through NVMe controller data. The device is opened once through
/// <see cref="DriveAccess.OpenNvme" />; every command rides the same handle, and a
/// Get Features command is issued only if its own capability bit was reported.
/// </summary>
[SupportedOSPlatform("windows")]
public class NvmeDeviceDetailsProvider : IDeviceDetailsProvider
{
    // The host memory buffer size is expressed in 4 KiB pages.
    private const ulong HostPageSizeInBytes = 4096;

    /// <summary>
    /// Doubles as the fallback namespace count when no controller record exists, so only namespace
    /// 1 is probed, and as the lower bound of the clamp in ReadNamespaces.
    /// </summary>
    private const uint FirstNamespaceId = 1;

    // Upper bound on how many namespace records are read, so a large value in the
    // controller capability field cannot multiply the number of admin commands issued.
    private const uint MaxNamespacesToRead = 32;

    private readonly ILogger __Logger;
    private readonly DriveAccess __DriveAccess;

    public NvmeDeviceDetailsProvider(ILogger<NvmeDeviceDetailsProvider> logger, DriveAccess driveAccess)
    {
        __Logger = logger;
        __DriveAccess = driveAccess;
    }

    public bool CanHandle(StorageBusType busType)
    {
        return busType == StorageBusType.Nvme;
    }

    public DeviceDetails GetDetails(DeviceInfo deviceInfo, CancellationToken token)
    {
        var physicalDriveId = deviceInfo.DeviceNumber;

        // A negative device number means there is no physical drive index to open or to query for
        // sector sizes, so the method returns before any handle is opened.
        if (physicalDriveId < 0)
        {
            return DeviceDetails.Unavailable(LimitationReason.IdentifyNotSupported);
        }

        token.ThrowIfCancellationRequested();
        // Captured before any command is sent and passed to DriveStateReader as the time of the
        // reading.
        var loadedAt = DateTime.UtcNow;

        var drive = __DriveAccess.OpenNvme(deviceInfo);

        // NVMe pass-through is not exposed for this device; have the caller fall back.
        if (drive is null)
        {
            return DeviceDetails.Unavailable(LimitationReason.IdentifyNotSupported);
        }

        var hasController = drive.TryGetIdentifyController(out var controllerData);

        if (!hasController)
        {
            __Logger.LogInformation("NVMe Identify Controller is not available for {Device}", deviceInfo.SystemId);
        }

        token.ThrowIfCancellationRequested();
        // The null-forgiving operator relies on TryGetIdentifyController having succeeded whenever
        // hasController is true.
        var controller = hasController ? NvmeIdentifyControllerParser.Parse(controllerData!) : null;
        // Without a controller the count falls back to 1, so at most namespace 1 is read.
        var namespaces = ReadNamespaces(
            drive,
            controller?.NamespaceCount ?? FirstNamespaceId,
            token,
            out var supports4KFormat,
            out var namespaceData);
        var topology = ReadTopology(deviceInfo);

        // Without a controller record and without a PCIe location there is nothing
        // device specific to report, even though pass-through is available.
        if (!hasController && topology.Link.Kind == LinkKind.Unknown)
        {
            return DeviceDetails.Unavailable(LimitationReason.IdentifyNotSupported);
        }

        // The raw SMART log bytes are kept as well as the parsed record because DriveStateReader
        // receives them below.
        var health = ReadHealth(drive, out var logData);
        var features = ReadFeatures(drive, controller);

        // Availability is Full when the controller was identified. It is Limited when only the
        // PCIe topology kept the method from returning early, and in that case NvmeIdentify stays
        // null.
        var details = new DeviceDetails
        {
            Availability = hasController ? DetailsAvailability.Full : DetailsAvailability.Limited,
            LimitationReason = hasController ? LimitationReason.None : LimitationReason.IdentifyNotSupported,
            IsNvmeDevice = true,
            NvmeController = controller,
            NvmeNamespaces = namespaces,
            NvmeIdentify = hasController ? new NvmeIdentifyData { Controller = controllerData!, Namespaces = namespaceData } : null,
            NvmeFeatures = features,
            Health = health,
            NvmeSmartAttributes = NvmeSmartAttributeCatalog.Build(health),
            SectorFormat = ReadSectorFormat(physicalDriveId, namespaces, supports4KFormat),
            Link = topology.Link,
            Location = topology.Location,
            Reading = DriveStateReader.FromNvme(
                deviceInfo,
                loadedAt,
                controller,
                namespaces.FirstOrDefault(it => it.Id == FirstNamespaceId),
                logData,
                null)
        };

        return details;
    }

    private IReadOnlyList<NvmeNamespaceInfo> ReadNamespaces(
        NvmeDrive drive,
        uint namespaceCount,
        CancellationToken token,
        out bool supports4KFormat,
        out IReadOnlyList<NvmeIdentifyNamespaceData> rawData)
    {
        supports4KFormat = false;
        var namespaces = new List<NvmeNamespaceInfo>();
        var raw = new List<NvmeIdentifyNamespaceData>();
        rawData = raw;
        // The requested count is clamped to the range 1 to 32. For example, a reported count of 0
        // becomes 1 and a count of 100 becomes 32, which also keeps the uint loop below from
        // running long.
        var maxNamespaces = Math.Min(Math.Max(namespaceCount, FirstNamespaceId), MaxNamespacesToRead);

        for (var namespaceId = FirstNamespaceId; namespaceId <= maxNamespaces; namespaceId++)
        {
            token.ThrowIfCancellationRequested();

            // A failed Identify Namespace skips that id, so the returned list can have gaps and
            // need not start at namespace 1.
            if (!drive.TryGetIdentifyNamespace(namespaceId, out var data))
            {
                continue;
            }

            var nsInfo = NvmeIdentifyNamespaceParser.Parse(data!, namespaceId);

            // An inactive namespace id returns an all-zero structure; skip those.
            if (nsInfo.SizeInLbas == 0)
            {
                continue;
            }

            // The 4K flag is taken from namespace 1 only. If that namespace is missing or
            // inactive, the flag stays false even when other namespaces exist.
            if (namespaceId == FirstNamespaceId)
            {
                supports4KFormat = NvmeIdentifyNamespaceParser.Supports4KFormat(data!);
            }

            namespaces.Add(nsInfo);
            // The raw record is added at the same point as the parsed entry, so both lists stay in
            // the same order and have the same length.
            raw.Add(new NvmeIdentifyNamespaceData(namespaceId, data!));
        }

        return namespaces;
    }

    /// <summary>
    /// Fetches the volatile write cache and host memory buffer features. Each Get
    /// Features command is issued only for a feature whose capability bit the
    /// controller raised, so the absence of a value is never read as "the feature is off".
    /// </summary>
    private static NvmeFeatureInfo? ReadFeatures(NvmeDrive drive, NvmeControllerInfo? controller)
    {
        // Without a controller record there are no capability bits, so no Get Features command is
        // sent and every feature stays unknown.
        if (controller is null)
        {
            return null;
        }

        var (hostMemoryBufferEnabled, hostMemoryBufferSize) = controller.SupportsHostMemoryBuffer
            ? ReadHostMemoryBuffer(drive)
            : (null, null);

        return new NvmeFeatureInfo
        {
            IsVolatileWriteCacheEnabled = controller.SupportsVolatileWriteCache ? ReadFeatureBit(drive, 0x06) : null,
            IsHostMemoryBufferEnabled = hostMemoryBufferEnabled,
            HostMemoryBufferSizeInBytes = hostMemoryBufferSize
        };
    }

    /// <summary>
    /// Feature 0x06 is the NVMe volatile write cache, and bit 0 of the returned value is read as
    /// its enable flag. A failed command yields null, not false.
    /// </summary>
    private static bool? ReadFeatureBit(NvmeDrive drive, int featureId)
    {
        if (!drive.TryGetFeature(featureId, out var value))
        {
            return null;
        }

        return (value & 0x1) != 0;
    }

    private static (bool? Enabled, ulong? SizeInBytes) ReadHostMemoryBuffer(NvmeDrive drive)
    {
        // Feature 0x0D is the host memory buffer. Its companion buffer carries the size that goes
        // with the returned value.
        if (!drive.TryGetFeature(0x0D, out var value, out var companion))
        {
            return (null, null);
        }

        var enabled = (value & 0x1) != 0;
        // When the buffer is disabled, or no companion data came back, the size is reported as
        // unknown rather than zero.
        if (!enabled || companion is null)
        {
            return (enabled, null);
        }

        // The first four companion bytes hold a little-endian page count. For example, 8192 pages
        // times 4096 gives 33,554,432 bytes. A count of 0 maps to null, and the uint is widened to
        // ulong before multiplying, so the product cannot overflow.
        var hostMemoryBufferSizeInPages = System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(companion);
        return (true, hostMemoryBufferSizeInPages == 0 ? null : hostMemoryBufferSizeInPages * HostPageSizeInBytes);
    }

    private NvmeHealthInfo? ReadHealth(NvmeDrive drive, out byte[]? logData)
    {
        // logData is reset to null on failure so callers never see a partial buffer.
        if (!drive.TryGetSmartLog(out logData))
        {
            logData = null;
            return null;
        }

        // The raw bytes are returned alongside whatever TryParse yields, so logData can hold data
        // even when the health record is null.
        return NvmeSmartLogParser.TryParse(logData);
    }

    private SectorFormatInfo? ReadSectorFormat(
        int driveId,
        IReadOnlyList<NvmeNamespaceInfo> namespaces,
        bool supports4KFormat)
    {
        // The return value is ignored. The out values are judged only by the zero checks that
        // follow.
        WinStorageAlignment.TryGetSectorSizes(driveId, out var logical, out var physical);

        // The active namespace format is authoritative; the adapter query is only a fallback.
        var namespaceLogicalSectorSize = namespaces.Count > 0 ? namespaces[0].LogicalSectorSize : 0;
        // namespaces[0] is the lowest active id that was read. For example, if the adapter reports
        // 512 and that namespace uses 4096, the result is 4096.
        if (namespaceLogicalSectorSize > 0)
        {
            logical = namespaceLogicalSectorSize;
        }

        if (logical == 0)
        {
            return null;
        }

        // A missing physical size is set equal to the logical size, for example 4096 and 4096.
        if (physical == 0)
        {
            physical = logical;
        }

        // The values come from direct NVMe pass-through, not through a bridge, so the bridge flag
        // is false.
        return new SectorFormatInfo
        {
            LogicalSectorSize = logical,
            PhysicalSectorSize = physical,
            Supports4KFormat = supports4KFormat,
            IsReportedByBridge = false
        };
    }

    /// <summary>
    /// Directly attached NVMe has no USB bridge, so the third value is always null, and no drive
    /// handle is opened here.
    /// </summary>
    public (LinkInfo Link, DeviceLocation Location, UsbBridgeInfo? Bridge) ReadConnection(DeviceInfo deviceInfo)
    {
        var topology = ReadTopology(deviceInfo);
        return (topology.Link, topology.Location, null);
    }

    private (LinkInfo Link, DeviceLocation Location) ReadTopology(DeviceInfo deviceInfo)
    {
        // A failed read leads to the neutral values.
        if (!WinPci.TryGetPciDeviceInfo(deviceInfo.SystemId, out var pci))
        {
            __Logger.LogInformation("PCIe topology is not available for {Device}", deviceInfo.SystemId);
            return (LinkInfo.Unknown, DeviceLocation.Unknown);
        }

        var link = new LinkInfo
        {
            Kind = LinkKind.Pcie,
            CurrentGeneration = pci.CurrentLinkSpeed,
            CurrentWidth = pci.CurrentLinkWidth,
            MaxGeneration = pci.MaxLinkSpeed,
            MaxWidth = pci.MaxLinkWidth
        };

        var location = new DeviceLocation
        {
            Kind = LocationKind.Pci,
            BusNumber = pci.BusNumber,
            DeviceNumber = pci.DeviceNumber,
            FunctionNumber = pci.FunctionNumber
        };

        return (link, location);
    }
}
