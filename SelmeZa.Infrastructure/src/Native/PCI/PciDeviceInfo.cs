namespace SelmeZa.Infrastructure.Native.PCI;

// Negotiated PCIe link speed code, 0 = not negotiated.
// Negotiated PCIe link width in lanes, 0 = not negotiated.
// Maximum PCIe link speed code supported by the device.
// Maximum PCIe link width in lanes supported by the device.
// Bus number
// Device number
// Function number
internal readonly record struct PciDeviceInfo(
    int CurrentLinkSpeed,
    int CurrentLinkWidth,
    int MaxLinkSpeed,
    int MaxLinkWidth,
    int BusNumber,
    int DeviceNumber,
    int FunctionNumber);
