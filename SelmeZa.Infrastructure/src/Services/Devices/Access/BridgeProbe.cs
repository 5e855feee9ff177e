using SelmeZa.Common.Extensions;
using SelmeZa.Domain.Entities;
using SelmeZa.Infrastructure.Native.ATA;
using SelmeZa.Infrastructure.Native.NVMe;
using SelmeZa.Infrastructure.Native.SCSI;
using SelmeZa.Infrastructure.Native.Storage;
using SelmeZa.Infrastructure.Native.USB;
using SelmeZa.Infrastructure.Services.Devices.Details;
using System.Runtime.Versioning;

namespace SelmeZa.Infrastructure.Services.Devices.Access;

/// <summary>
/// What something on the other end of a route answered to an identify
/// command, together with the route it answered on.
/// </summary>
internal sealed record BridgeAnswer(
    KnownDriveRoute Route,
    ATA_IDENTIFY_DEVICE? Ata = null,
    byte[]? NvmeIdentify = null);

/// <summary>
/// Finds the route a drive answers on by asking each passage whether anything
/// sits behind it.
///
/// Every probe is a command, and a command to a port with nothing behind it
/// may time out rather than refuse - so probes are only sent where they can
/// be expected to find something.
/// </summary>
[SupportedOSPlatform("windows")]
internal static class BridgeProbe
{
    /// <summary>
    /// Probes a drive that may sit behind a USB bridge, trying NVMe
    /// pass-through first where the bridge or name suggests NVMe, and ATA
    /// pass-through otherwise.
    /// </summary>
    public static BridgeAnswer? Basic(int physicalDriveId, string? deviceId, string rawFriendlyName, bool isRemovableMedia)
    {
        // When the device id is empty or no USB details are found, usb stays null, and the policy
        // and vendor choice below must handle that.
        var usb = deviceId.HasText() && WinUsb.TryGetUsbDeviceInfo(deviceId, out var found) ? found : (UsbDeviceInfo?)null;
        // Only names carrying " USB Device" can be skipped. The two named models are always
        // probed, and every other such name is probed only when the policy allows it.
        if (rawFriendlyName.Contains(" USB Device", StringComparison.Ordinal)
            && !rawFriendlyName.Contains("SanDisk Extreme", StringComparison.OrdinalIgnoreCase)
            && !rawFriendlyName.Contains("Kingston DT Ultimate", StringComparison.OrdinalIgnoreCase)
            && !UsbPassthroughPolicy.ShouldProbe(isRemovableMedia, usb, rawFriendlyName, null))
            return null;

        // None means nothing hints at NVMe, so ATA pass-through is tried first and NVMe over all
        // vendor framings is the fallback.
        var vendors = GetNvmeBridgeVendors(usb, rawFriendlyName);
        if (vendors != UsbNvmeBridgeVendors.None)
        {
            // When NVMe is suggested but no framing answers, ATA pass-through is still tried with
            // the full set of framings (standardOnly false).
            return ThroughNvme(physicalDriveId, vendors) ?? ThroughAta(physicalDriveId, false);
        }

        var answer = ThroughAta(physicalDriveId, false);
        return answer ?? ThroughNvme(physicalDriveId, UsbNvmeBridgeVendors.All);
    }

    /// <summary>
    /// The passage a drive answers on, or none: native NVMe drives are not
    /// probed here, USB drives are tried over NVMe pass-through, then
    /// natively, then over ATA pass-through, and all others natively, then
    /// over ATA pass-through.
    /// </summary>
    public static BridgeAnswer? Extended(DeviceInfo deviceInfo, int physicalDriveId)
    {
        //  A drive the operating system already reports as NVMe needs no probe.
        if (deviceInfo.BusType == StorageBusType.Nvme) return null;

        //  USB enclosures may hold an NVMe drive, so NVMe pass-through is
        //  tried first with the bridge vendors the enclosure suggests.
        if (deviceInfo.BusType == StorageBusType.Usb)
        {
            // This holds the bridge's USB details, or null when the system id resolves to none.
            // The vendor and product check below relies on them.
            var passages = WinUsb.TryGetUsbDeviceInfo(deviceInfo.SystemId, out var usb)
                ? (UsbDeviceInfo?)usb
                : null;
            var removable = WinStorageDevice.IsRemovableMedia(physicalDriveId);
            // When the policy declines probing, ATA pass-through further down is limited to
            // standard framing only.
            var probing = UsbPassthroughPolicy.ShouldProbe(removable, passages, deviceInfo.Model, deviceInfo.FriendlyName);
            var vendors = UsbPassthroughPolicy.GetNvmeBridgeVendors(probing, passages, deviceInfo.Model, deviceInfo.FriendlyName);
            if (ThroughNvme(physicalDriveId, vendors) is { } nvmeAnswer)
                return nvmeAnswer;

            //  A known NVMe USB enclosure that did not answer NVMe
            //  pass-through is not asked ATA commands.
            if (passages.HasValue && UsbDeviceDetailsProvider.IsNvmeDrive(deviceInfo, passages.Value.VendorId, passages.Value.ProductId))
                return null;

            // The native identify comes before ATA pass-through, so a bridge that translates on
            // its own needs no vendor framing.
            return Native(physicalDriveId) ?? ThroughAta(physicalDriveId, !probing);
        }

        // SATA and other buses never get NVMe pass-through; only the native and ATA pass-through
        // routes are tried.
        return Native(physicalDriveId) ?? ThroughAta(physicalDriveId, false);
    }

    /// <summary>
    /// The route a drive is already known to have - asked before anything is
    /// commanded, by whoever opens it for the second time.
    /// </summary>
    public static BridgeAnswer? Known(KnownDriveRoute route, int physicalDriveId)
    {
        // A remembered ATA route is tried alone. If it fails, the result is null rather than
        // falling back to an NVMe probe.
        if (route.AtaRoute is { } ataRoute)
        {
            return WinSCSI.IdentifyAtaDeviceThroughtUSB(physicalDriveId, ataRoute, out _) is { } ata
                ? new BridgeAnswer(route, ata)
                : null;
        }

        // Only the remembered protocol and bridge are tried. The answer keeps the framing that
        // actually responded, which may differ from the stored route.
        if (route.NvmeProtocol is { } protocol
            && WinSCSI.IdentifyNVMeDeviceThroughtUSB(physicalDriveId, route.NvmeBridge, out var framing, protocol) is { } identify)
        {
            return new BridgeAnswer(KnownDriveRoute.UsbNvme(framing), NvmeIdentify: WinNVMe.ToRawIdentifyData(identify));
        }

        return null;
    }

    /// <summary>
    /// Which bridge vendors' NVMe pass-through framings are worth trying for
    /// a drive: those the policy names where the USB bridge is a likely NVMe
    /// bridge, all of them where the model is named as NVMe, and none
    /// otherwise.
    /// </summary>
    private static UsbNvmeBridgeVendors GetNvmeBridgeVendors(UsbDeviceInfo? usb, string deviceModel)
    {
        // A recognised NVMe bridge narrows the vendors to what the policy picks. The empty string
        // stands in for the missing friendly name.
        if (usb is { } bridge && UsbBridgeCatalog.IsLikelyNvmeBridge(bridge.VendorId, bridge.ProductId))
        {
            return UsbPassthroughPolicy.GetNvmeBridgeVendors(true, usb, deviceModel, string.Empty);
        }

        // When the bridge is unknown, the model name alone decides: named NVMe tries every
        // framing, and anything else tries none.
        return UsbPassthroughPolicy.IsNamedNvme(deviceModel, string.Empty)
            ? UsbNvmeBridgeVendors.All
            : UsbNvmeBridgeVendors.None;
    }

    private static BridgeAnswer? Native(int physicalDriveId)
    {
        // This is a route with no USB framing, so when the drive is opened the passport gets no
        // USB route and becomes a direct drive.
        return WinATA.IdentifyDevice(physicalDriveId) is { } answered
            ? new BridgeAnswer(KnownDriveRoute.Sata(), Ata: answered)
            : null;
    }


    private static BridgeAnswer? ThroughAta(int physicalDriveId, bool standardOnly)
    {
        // The framing that answered is captured in route and stored in the answer, so later opens
        // reuse it through Known.
        return WinSCSI.IdentifyAtaDeviceThroughtUSB(physicalDriveId, standardOnly, out _, out var route, null) is { } answered
            ? new BridgeAnswer(KnownDriveRoute.Sata(route), Ata: answered)
            : null;
    }

    private static BridgeAnswer? ThroughNvme(int physicalDriveId, UsbNvmeBridgeVendors vendors)
    {
        // The identify data is kept in raw form alongside the framing that answered.
        return WinSCSI.IdentifyNVMeDeviceThroughtUSB(physicalDriveId, vendors, out var framing) is { } answered
            ? new BridgeAnswer(KnownDriveRoute.UsbNvme(framing), NvmeIdentify: WinNVMe.ToRawIdentifyData(answered))
            : null;
    }
}
