using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Native.SCSI;

namespace SelmeZa.Infrastructure.Services.Devices;

/// <summary>
/// The way a drive was found to answer: ATA (directly or through a USB bridge framing) or NVMe
/// (natively or through a bridge vendor's framing).
/// </summary>
public sealed record KnownDriveRoute
{
    private KnownDriveRoute(DeviceType deviceType, AtaUsbRoute? ataRoute, COMMAND_TYPE? nvmeProtocol)
    {
        DeviceType = deviceType;
        AtaRoute = ataRoute;
        NvmeProtocol = nvmeProtocol;
    }

    public DeviceType DeviceType { get; }

    /// <summary>The bridge framing of an ATA drive; null when it is attached directly.</summary>
    public AtaUsbRoute? AtaRoute { get; }

    /// <summary>The bridge framing of an NVMe drive; null for a native NVMe drive.</summary>
    public COMMAND_TYPE? NvmeProtocol { get; }

    public UsbNvmeBridgeVendors NvmeBridge => NvmeProtocol switch
    {
        COMMAND_TYPE.CMD_TYPE_NVME_JMICRON => UsbNvmeBridgeVendors.JMicron,
        COMMAND_TYPE.CMD_TYPE_NVME_ASMEDIA or COMMAND_TYPE.CMD_TYPE_NVME_ASMEDIA_BASIC => UsbNvmeBridgeVendors.ASMedia,
        COMMAND_TYPE.CMD_TYPE_NVME_REALTEK or COMMAND_TYPE.CMD_TYPE_NVME_REALTEK_BASIC => UsbNvmeBridgeVendors.Realtek,
        _ => UsbNvmeBridgeVendors.None,
    };

    /// <summary>
    /// A bridge framing that carries only identify and log reads, no admin commands.
    /// </summary>
    public bool IsBasicNvme => NvmeProtocol is COMMAND_TYPE.CMD_TYPE_NVME_ASMEDIA_BASIC or COMMAND_TYPE.CMD_TYPE_NVME_REALTEK_BASIC;

    public static KnownDriveRoute Sata(AtaUsbRoute? route = null) => new(DeviceType.Sata, route, null);

    public static KnownDriveRoute Nvme() => new(DeviceType.Nvme, null, null);

    public static KnownDriveRoute UsbNvme(COMMAND_TYPE framing) => new(DeviceType.Nvme, null, framing);
}
