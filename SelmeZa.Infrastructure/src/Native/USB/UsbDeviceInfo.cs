namespace SelmeZa.Infrastructure.Native.USB;

/// <summary>
/// USBデバイスの情報を格納する構造体
/// </summary>
internal readonly record struct UsbDeviceInfo(
    ushort VendorId,
    ushort ProductId,
    string HardwareId,
    int PortNumber,
    string? HubDeviceId,
    string? Service,
    string? LocationInfo);
