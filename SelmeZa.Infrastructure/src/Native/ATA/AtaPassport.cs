using SelmeZa.Infrastructure.Native.SCSI;

namespace SelmeZa.Infrastructure.Native.ATA;

/// <summary>
/// A drive's verified answer to IDENTIFY DEVICE: the parsed data, the raw sector and the USB route
/// it answered on (none for a directly attached drive).
/// </summary>
public readonly record struct AtaPassport(ATA_IDENTIFY_DEVICE Identify, AtaUsbRoute? UsbRoute, byte[] Raw)
{
    public bool IsUsbBridge => UsbRoute.HasValue;
}
