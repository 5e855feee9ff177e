namespace SelmeZa.Infrastructure.Native.SCSI;

/// <summary>
/// The framing a command travels in through a USB bridge: SAT ATA PASS-THROUGH for ATA drives,
/// one of the bridge vendors' NVMe pass-through framings for NVMe drives.
/// </summary>
public enum COMMAND_TYPE
{
    CMD_TYPE_SAT,
    CMD_TYPE_NVME_JMICRON,
    CMD_TYPE_NVME_ASMEDIA,
    CMD_TYPE_NVME_ASMEDIA_BASIC,
    CMD_TYPE_NVME_REALTEK,
    CMD_TYPE_NVME_REALTEK_BASIC,
}

/// <summary>
/// The USB bridge vendors whose NVMe pass-through framings can be tried.
/// </summary>
[Flags]
public enum UsbNvmeBridgeVendors
{
    None = 0,
    JMicron = 1,
    ASMedia = 2,
    Realtek = 4,
    All = JMicron | ASMedia | Realtek,
}

/// <summary>
/// How ATA commands reach a drive behind a USB bridge: the framing and the device register value
/// the drive answered to.
/// </summary>
public struct AtaUsbRoute
{
    public AtaUsbRoute(COMMAND_TYPE type, byte target)
    {
        Type = type;
        Target = target;
    }

    public COMMAND_TYPE Type { get; set; }

    public byte Target { get; set; }

    /// <summary>
    /// SAT ATA PASS-THROUGH (16) carries the 48-bit registers; other framings carry none.
    /// </summary>
    public readonly bool CanSendExtendedCommands => Type == COMMAND_TYPE.CMD_TYPE_SAT;

    public override readonly string ToString() => $"{Type} 0x{Target:X2}";
}
