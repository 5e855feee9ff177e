using SelmeZa.Infrastructure.Native.DeviceNodes;

namespace SelmeZa.Infrastructure.Native.PCI;

internal static class WinPci
{
    private static readonly Guid PciDeviceCategory = new("3ab22e31-8264-4b4e-9af5-a8d2d8e33e62");

    // DEVPROPKEY pid values per pciprop.h:
    // DEVPKEY_PciDevice_CurrentLinkSpeed = 9, CurrentLinkWidth = 10, MaxLinkSpeed = 11, MaxLinkWidth = 12.
    private static readonly WinDeviceNode.DEVPROPKEY CurrentLinkSpeedKey = new(PciDeviceCategory, 9);
    private static readonly WinDeviceNode.DEVPROPKEY CurrentLinkWidthKey = new(PciDeviceCategory, 10);
    private static readonly WinDeviceNode.DEVPROPKEY MaxLinkSpeedKey = new(PciDeviceCategory, 11);
    private static readonly WinDeviceNode.DEVPROPKEY MaxLinkWidthKey = new(PciDeviceCategory, 12);

    /// <summary>
    /// Reads PCIe negotiation state for the storage device by walking to its parent (the NVMe
    /// controller) in the device tree and pulling the pciprop.h PciDevice link properties. Returns
    /// false rather than throwing when the parent or its link properties are unavailable.
    /// </summary>
    public static bool TryGetPciDeviceInfo(string deviceInstanceId, out PciDeviceInfo info)
    {
        info = default;

        try
        {
            // Link properties are stored on the parent PCI function, not on the disk node, so a
            // disk with no parent yields false.
            if (!WinDeviceNode.TryLocate(deviceInstanceId, out uint devInst)) return false;
            if (!WinDeviceNode.TryGetParent(devInst, out uint parentDevInst)) return false;

            // Current link speed is the one required property; without it the device is treated as
            // having no PCI link at all.
            if (!WinDeviceNode.TryGetUInt32Property(parentDevInst, CurrentLinkSpeedKey, out uint currentSpeed)) return false;

            // The remaining reads are best effort: a missing property leaves its value at 0, and 0
            // width reads as not negotiated.
            WinDeviceNode.TryGetUInt32Property(parentDevInst, CurrentLinkWidthKey, out uint currentWidth);
            WinDeviceNode.TryGetUInt32Property(parentDevInst, MaxLinkSpeedKey, out uint maxSpeed);
            WinDeviceNode.TryGetUInt32Property(parentDevInst, MaxLinkWidthKey, out uint maxWidth);
            WinDeviceNode.TryGetUInt32Property(parentDevInst, WinDeviceNode.BusNumberKey, out uint busNumber);
            WinDeviceNode.TryGetUInt32Property(parentDevInst, WinDeviceNode.AddressKey, out uint address);

            // The address packs device in the high 16 bits and function in the low 16, so
            // 0x00020001 gives device 2, function 1.
            info = new PciDeviceInfo(
                (int)currentSpeed,
                (int)currentWidth,
                (int)maxSpeed,
                (int)maxWidth,
                (int)busNumber,
                (int)(address >> 16),
                (int)(address & 0xFFFF));

            return true;
        }
        catch
        {
            return false;
        }
    }
}
