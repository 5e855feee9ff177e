using System.Collections.Generic;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Infrastructure.Native.SCSI;
using SelmeZa.Infrastructure.Native.USB;

namespace SelmeZa.Infrastructure.Services.Devices.Details;

/// <summary>
/// Decides whether a USB drive is worth the NVMe-over-USB pass-through setup, and which bridge
/// families to try. Split out so the decision is testable without touching the drive.
/// </summary>
internal static class UsbPassthroughPolicy
{
    private const ushort JMICRON_VENDOR_ID = 0x152D;
    private const ushort ASMEDIA_VENDOR_ID = 0x174C;
    private const ushort REALTEK_VENDOR_ID = 0x0BDA;

    // Bridge chips sold under another vendor's USB IDs, mapped to the chip's family.
    private static readonly Dictionary<(ushort Vendor, ushort Product), UsbNvmeBridgeVendors> RebrandedBridges = new()
    {
        [(0x0B05, 0x1932)] = UsbNvmeBridgeVendors.ASMedia,
    };

    /// <summary>
    /// Whether a drive could be an NVMe device at all: fixed drives are always probed, removable
    /// media only behind a known bridge or when it names itself NVMe.
    /// </summary>
    internal static bool ShouldProbe(bool isRemovableMedia, UsbDeviceInfo? usb, string? model, string? friendlyName)
    {
        var isKnownEnclosure =
            usb is { } bridge
            && UsbBridgeCatalog.IsKnownBridge(bridge.VendorId, bridge.ProductId);

        // Removable media outside a known enclosure is probed only when its name says NVMe, so
        // plain USB sticks are skipped.
        if (isRemovableMedia && !isKnownEnclosure)
            return IsNamedNvme(model, friendlyName);

        return true;
    }

    /// <summary>
    /// Bridge families to try NVMe pass-through with: a rebadged bridge by its IDs, otherwise the
    /// family of the USB vendor, otherwise all of them when the drive names itself NVMe.
    /// </summary>
    public static UsbNvmeBridgeVendors GetNvmeBridgeVendors(bool shouldProbe, UsbDeviceInfo? usb, string? model, string? friendlyName)
    {
        if (!shouldProbe)
            return UsbNvmeBridgeVendors.None;

        // The rebadged table is checked before the vendor switch, since those IDs carry another
        // vendor's vendor ID.
        if (usb is { } bridge && RebrandedBridges.TryGetValue((bridge.VendorId, bridge.ProductId), out var vendors))
            return vendors;

        var vendor = usb?.VendorId switch
        {
            JMICRON_VENDOR_ID => UsbNvmeBridgeVendors.JMicron,
            ASMEDIA_VENDOR_ID => UsbNvmeBridgeVendors.ASMedia,
            REALTEK_VENDOR_ID => UsbNvmeBridgeVendors.Realtek,
            _ => UsbNvmeBridgeVendors.None
        };
        if (vendor != UsbNvmeBridgeVendors.None)
            return vendor;

        // All families are tried only on the name evidence, because no vendor ID narrowed the
        // choice.
        return IsNamedNvme(model, friendlyName) ? UsbNvmeBridgeVendors.All : UsbNvmeBridgeVendors.None;
    }

    /// <summary>
    /// Whether the drive's model or friendly name says NVMe.
    /// </summary>
    internal static bool IsNamedNvme(string? model, string? friendlyName)
        => model?.Contains("NVMe", StringComparison.OrdinalIgnoreCase) == true
        || friendlyName?.Contains("NVMe", StringComparison.OrdinalIgnoreCase) == true;
}
