using System.Runtime.InteropServices;
using SelmeZa.Infrastructure.Native.ATA;
using SelmeZa.Infrastructure.Native.NVMe;
using SelmeZa.Infrastructure.Native.NVMe.Usb;

namespace SelmeZa.Infrastructure.Native.SCSI;

/// <summary>
/// ATA and NVMe commands to drives behind USB bridges, wrapped in SCSI pass-through: SAT ATA
/// PASS-THROUGH (16) for ATA drives, the bridge vendors' framings for NVMe drives.
/// </summary>
internal static class WinSCSI
{
    private const byte ATA_PASS_THROUGH_16 = 0x85;

    // SAT protocol field values
    private const byte PROTOCOL_NON_DATA = 3;
    private const byte PROTOCOL_PIO_DATA_IN = 4;
    private const byte PROTOCOL_PIO_DATA_OUT = 5;
    private const byte PROTOCOL_RETURN_RESPONSE = 15;

    // SAT flags byte: CK_COND, T_DIR (from device), BYTE_BLOCK, T_LENGTH in the count field
    private const byte CK_COND = 0x20;
    private const byte T_DIR_IN = 0x08;
    private const byte BYTE_BLOCK = 0x04;
    private const byte T_LENGTH_COUNT = 0x02;

    private const byte SCSI_STATUS_CHECK_CONDITION = 0x02;
    private const int SECTOR_SIZE = 512;
    private const int NVME_IDENTIFY_SIZE = 4096;
    private const int NVME_LOG_SIZE = 512;
    private const uint ATA_TIMEOUT = Constants.ATA_COMMAND_TIMEOUT_SECONDS;
    private const uint NVME_TIMEOUT = Constants.NVME_COMMAND_TIMEOUT_SECONDS;

    // The device register of the drive answering as master, then as slave
    private const byte TARGET_MASTER = 0xA0;
    private const byte TARGET_SLAVE = 0xB0;

    private const byte SMART_COMMAND = 0xB0;
    private const byte SMART_CYL_LOW = 0x4F;
    private const byte SMART_CYL_HIGH = 0xC2;

    #region ATA through SAT

    public static ATA_IDENTIFY_DEVICE? IdentifyAtaDeviceThroughtUSB(int physicalDriveId, AtaUsbRoute route, out byte[]? raw)
    {
        using var handle = DriveIoHandle.Open(physicalDriveId);
        return IdentifyAtaDeviceThroughtUSB(handle, route, out raw);
    }

    /// <summary>
    /// IDENTIFY DEVICE over the given route; the strings come back in reading order.
    /// </summary>
    public static ATA_IDENTIFY_DEVICE? IdentifyAtaDeviceThroughtUSB(DriveIoHandle handle, AtaUsbRoute route, out byte[]? raw)
    {
        raw = null;
        var command = new AtaBridgeCommand(0xEC, 0, 1, 0, 0, 0, 0, true, SECTOR_SIZE);
        var data = new byte[SECTOR_SIZE];
        if (!Send(handle, route, command, data, out _, out _) || !IsAnswered(data))
            return null;

        var identify = ToIdentify(data);
        identify.ChangeStringsByteOrder();
        raw = data;
        return identify;
    }

    /// <summary>
    /// Looks for the route an ATA drive behind a bridge answers IDENTIFY DEVICE on: the preferred
    /// route first, then SAT to the master device and, unless only the standard framing is
    /// wanted, SAT to the slave device.
    /// </summary>
    public static ATA_IDENTIFY_DEVICE? IdentifyAtaDeviceThroughtUSB(int physicalDriveId, bool standardOnly, out byte[]? raw, out AtaUsbRoute route, AtaUsbRoute? preferred)
    {
        using var handle = DriveIoHandle.Open(physicalDriveId);
        raw = null;
        route = default;
        if (!handle.IsOpen)
            return null;

        var candidates = new List<AtaUsbRoute>();
        if (preferred is { } first)
            candidates.Add(first);
        candidates.Add(new AtaUsbRoute(COMMAND_TYPE.CMD_TYPE_SAT, TARGET_MASTER));
        if (!standardOnly)
            candidates.Add(new AtaUsbRoute(COMMAND_TYPE.CMD_TYPE_SAT, TARGET_SLAVE));

        foreach (var candidate in candidates)
        {
            if (IdentifyAtaDeviceThroughtUSB(handle, candidate, out raw) is { } identify)
            {
                route = candidate;
                return identify;
            }
        }
        return null;
    }

    public static byte[]? SmartReadDataThroughUsb(int physicalDriveId, AtaUsbRoute route)
        => SmartReadThroughUsb(physicalDriveId, route, 0xD0, 0);

    public static byte[]? SmartReadThresholdsThroughUsb(int physicalDriveId, AtaUsbRoute route)
        => SmartReadThroughUsb(physicalDriveId, route, 0xD1, 0);

    public static byte[]? SmartReadLogThroughUsb(int physicalDriveId, AtaUsbRoute route, byte logAddress)
        => SmartReadThroughUsb(physicalDriveId, route, 0xD5, logAddress);

    /// <summary>
    /// SMART RETURN STATUS: true when the drive reports no threshold exceeded, false when it
    /// reports one, null when there is no readable answer.
    /// </summary>
    public static bool? SmartReturnStatusThroughUsb(int physicalDriveId, AtaUsbRoute route)
    {
        using var handle = DriveIoHandle.Open(physicalDriveId);
        var command = new AtaBridgeCommand(SMART_COMMAND, 0xDA, 0, 0, SMART_CYL_LOW, SMART_CYL_HIGH, 0, false, 0, NeedRegisters: true);
        if (!Send(handle, route, command, [], out var registers, out _))
            return null;
        return WinATA.ToSmartStatus(registers.LbaMid, registers.LbaHigh);
    }

    public static byte[]? ReadDcoThroughUsb(int physicalDriveId, AtaUsbRoute route)
    {
        using var handle = DriveIoHandle.Open(physicalDriveId);
        // DEVICE CONFIGURATION IDENTIFY
        var command = new AtaBridgeCommand(0xB1, 0xC2, 1, 0, 0, 0, 0, true, SECTOR_SIZE);
        var data = new byte[SECTOR_SIZE];
        return Send(handle, route, command, data, out _, out _) ? data : null;
    }

    /// <summary>
    /// READ NATIVE MAX ADDRESS EXT (27h) for 48-bit drives, READ NATIVE MAX ADDRESS (F8h)
    /// otherwise.
    /// </summary>
    public static ulong? ReadNativeMaxAddressThroughUsb(int physicalDriveId, AtaUsbRoute route, bool isLba48, out string? failure)
        => isLba48
            ? ReadMaxAddress(physicalDriveId, route, 0x27, 0, true, out failure)
            : ReadMaxAddress(physicalDriveId, route, 0xF8, 0, false, out failure);

    /// <summary>
    /// GET NATIVE MAX ADDRESS EXT (78h/0000h) of the accessible max address feature set.
    /// </summary>
    public static ulong? ReadAccessibleMaxAddressThroughUsb(int physicalDriveId, AtaUsbRoute route, out string? failure)
        => ReadMaxAddress(physicalDriveId, route, 0x78, 0, true, out failure);

    /// <summary>
    /// Sends one ATA command in the route's framing. With NeedRegisters the registers come from
    /// the sense data the bridge returns; a drive error fails the call with its description.
    /// </summary>
    public static bool SendCommandThroughUsbBridge(DriveIoHandle handle, AtaUsbRoute route, AtaBridgeCommand command, out AtaReturnRegisters registers, out string failure)
    {
        var data = command.DataOut is { } output
            ? (byte[])output.Clone()
            : new byte[command.IsDataIn ? command.DataTransferLength : 0];
        return Send(handle, route, command, data, out registers, out failure);
    }

    /// <summary>
    /// Asks the bridge for the ATA registers of the last command (SAT protocol 15, Return
    /// Response Information).
    /// </summary>
    public static bool TryReadReturnResponse(DriveIoHandle handle, out AtaReturnRegisters response)
    {
        response = default;
        var cdb = new byte[16];
        cdb[0] = ATA_PASS_THROUGH_16;
        cdb[1] = PROTOCOL_RETURN_RESPONSE << 1;
        cdb[2] = T_DIR_IN | BYTE_BLOCK;
        var data = new byte[AtaReturnRegisters.RETURN_RESPONSE_LENGTH];
        var result = ScsiPassthrough.Send(handle, cdb, ScsiPassthrough.SCSI_IOCTL_DATA_IN, data, ATA_TIMEOUT);
        return result.Succeeded && AtaReturnRegisters.TryParseReturnResponse(data, out response);
    }

    private static byte[]? SmartReadThroughUsb(int physicalDriveId, AtaUsbRoute route, byte feature, byte logAddress)
    {
        using var handle = DriveIoHandle.Open(physicalDriveId);
        var command = new AtaBridgeCommand(SMART_COMMAND, feature, 1, logAddress, SMART_CYL_LOW, SMART_CYL_HIGH, 0, true, SECTOR_SIZE);
        var data = new byte[SECTOR_SIZE];
        return Send(handle, route, command, data, out _, out _) ? data : null;
    }

    private static ulong? ReadMaxAddress(int physicalDriveId, AtaUsbRoute route, byte opcode, byte feature, bool isLba48, out string? failure)
    {
        if (isLba48 && !route.CanSendExtendedCommands)
        {
            failure = $"the {route.Type} bridge does not pass 48-bit commands";
            return null;
        }

        using var handle = DriveIoHandle.Open(physicalDriveId);
        // LBA mode: bit 6 of the device register
        var command = new AtaBridgeCommand(opcode, feature, 0, 0, 0, 0, 0x40, false, 0, NeedRegisters: true, IsExtended: isLba48);
        if (!Send(handle, route, command, [], out var registers, out var error))
        {
            failure = error;
            return null;
        }

        if (isLba48 && !registers.Extended)
        {
            failure = "the bridge returned no 48-bit registers";
            return null;
        }

        failure = null;
        return isLba48 ? registers.ToLba48() : registers.ToLba28();
    }

    private static bool Send(DriveIoHandle handle, AtaUsbRoute route, AtaBridgeCommand command, Span<byte> data, out AtaReturnRegisters registers, out string failure)
    {
        registers = default;
        failure = null;
        if (route.Type != COMMAND_TYPE.CMD_TYPE_SAT)
        {
            failure = $"{route.Type} is no ATA framing";
            return false;
        }

        if (command.IsExtended && !route.CanSendExtendedCommands)
        {
            failure = $"the {route.Type} bridge does not pass 48-bit commands";
            return false;
        }

        var cdb = BuildSat16(command, (byte)(command.Device | route.Target), data.Length);
        byte direction = data.Length == 0
            ? ScsiPassthrough.SCSI_IOCTL_DATA_UNSPECIFIED
            : command.DataOut is not null ? ScsiPassthrough.SCSI_IOCTL_DATA_OUT : ScsiPassthrough.SCSI_IOCTL_DATA_IN;
        var result = ScsiPassthrough.Send(handle, cdb, direction, data, command.TimeoutSeconds ?? ATA_TIMEOUT);
        if (!result.Sent)
        {
            failure = result.Describe();
            return false;
        }

        bool hasRegisters = AtaReturnRegisters.TryParse(result.Sense, out registers);
        if (hasRegisters && registers.Failed)
        {
            failure = registers.Describe();
            return false;
        }

        if (command.NeedRegisters && !hasRegisters)
        {
            failure = AtaReturnRegisters.HidesExtendedRegisters(result.Sense)
                ? "the bridge returned only the low-order registers"
                : $"the bridge returned no registers, {result.Describe()}";
            return false;
        }

        // Without registers asked for, a CHECK CONDITION that carries no ATA status is a bridge
        // refusal; with ChecksScsiStatus any status but GOOD is.
        if (result.ScsiStatus != 0 && (command.ChecksScsiStatus || !hasRegisters && result.ScsiStatus == SCSI_STATUS_CHECK_CONDITION))
        {
            failure = result.Describe();
            return false;
        }

        return true;
    }

    /// <summary>
    /// SAT ATA PASS-THROUGH (16): the previous (high-order) register bytes sit before the current
    /// ones, the device register at 13 and the command at 14.
    /// </summary>
    internal static byte[] BuildSat16(in AtaBridgeCommand command, byte device, int dataLength)
    {
        byte protocol = dataLength == 0
            ? PROTOCOL_NON_DATA
            : command.DataOut is not null ? PROTOCOL_PIO_DATA_OUT : PROTOCOL_PIO_DATA_IN;
        var cdb = new byte[16];
        cdb[0] = ATA_PASS_THROUGH_16;
        cdb[1] = (byte)(protocol << 1 | (command.IsExtended ? 1 : 0));
        byte flags = command.NeedRegisters ? CK_COND : (byte)0;
        if (dataLength > 0)
            flags |= (byte)(BYTE_BLOCK | T_LENGTH_COUNT | (command.DataOut is null ? T_DIR_IN : 0));
        cdb[2] = flags;
        if (command.IsExtended)
        {
            cdb[3] = command.Feature48;
            cdb[5] = command.SectorCount48;
            cdb[7] = command.LbaLow48;
            cdb[9] = command.LbaMid48;
            cdb[11] = command.LbaHigh48;
        }
        cdb[4] = command.Feature;
        cdb[6] = command.SectorCount;
        cdb[8] = command.LbaLow;
        cdb[10] = command.LbaMid;
        cdb[12] = command.LbaHigh;
        cdb[13] = device;
        cdb[14] = command.Command;
        return cdb;
    }

    private static unsafe ATA_IDENTIFY_DEVICE ToIdentify(byte[] data)
    {
        fixed (byte* pointer = data)
        {
            return Marshal.PtrToStructure<ATA_IDENTIFY_DEVICE>((IntPtr)pointer);
        }
    }

    private static bool IsAnswered(ReadOnlySpan<byte> data) => data.ContainsAnyExcept((byte)0);

    #endregion

    #region NVMe through bridge framings

    /// <summary>
    /// Looks for the framing an NVMe drive behind a bridge answers Identify Controller on: the
    /// given protocol alone where one is named, otherwise each framing of the given vendors, full
    /// before basic.
    /// </summary>
    public static byte[]? IdentifyNVMeDeviceThroughtUSB(int physicalDriveId, UsbNvmeBridgeVendors vendors, out COMMAND_TYPE framing, COMMAND_TYPE? protocol = null)
    {
        framing = default;
        var candidates = protocol is { } known ? [known] : FramingsOf(vendors);
        foreach (var candidate in candidates)
        {
            if (IdentifyNVMeDeviceThroughProtocol(physicalDriveId, candidate) is { } identify)
            {
                framing = candidate;
                return identify;
            }
        }
        return null;
    }

    /// <summary>
    /// Identify Controller in one framing; null when the bridge gave no identify answer.
    /// </summary>
    public static byte[]? IdentifyNVMeDeviceThroughProtocol(int physicalDriveId, COMMAND_TYPE protocol)
    {
        using var handle = DriveIoHandle.Open(physicalDriveId);
        if (!handle.IsOpen)
            return null;
        var data = new byte[NVME_IDENTIFY_SIZE];
        bool answered = protocol switch
        {
            COMMAND_TYPE.CMD_TYPE_NVME_JMICRON =>
                (WinJMicronNvme.SendAdminDataIn(handle, NvmeIdentifyCommand.OPCODE, 0, NvmeIdentifyCommand.CNS_CONTROLLER, 0, NVME_TIMEOUT, data, out _)
                 || WinJMicronNvme.SendAdminDataIn(handle, NvmeIdentifyCommand.OPCODE, 0, NvmeIdentifyCommand.CNS_CONTROLLER, 0, NVME_TIMEOUT, data.AsSpan(0, SECTOR_SIZE), out _))
                && WinJMicronNvme.IsIdentifyAnswer(data),
            COMMAND_TYPE.CMD_TYPE_NVME_ASMEDIA =>
                WinASMediaNvme.SendAdminDataIn(handle, NvmeIdentifyCommand.OPCODE, 0, NvmeIdentifyCommand.CNS_CONTROLLER, 0, NVME_TIMEOUT, data, out _)
                && NvmeIdentifyCommand.IsAnswered(data),
            COMMAND_TYPE.CMD_TYPE_NVME_ASMEDIA_BASIC =>
                ScsiPassthrough.Send(handle, ASMediaNvmeCommand.BuildBasicCdb(NvmeIdentifyCommand.OPCODE, NvmeIdentifyCommand.CNS_CONTROLLER), ScsiPassthrough.SCSI_IOCTL_DATA_IN, data, NVME_TIMEOUT).Succeeded
                && NvmeIdentifyCommand.IsAnswered(data),
            COMMAND_TYPE.CMD_TYPE_NVME_REALTEK =>
                WinRealtekNvme.SendAdminDataIn(handle, NvmeIdentifyCommand.OPCODE, 0, NvmeIdentifyCommand.CNS_CONTROLLER, 0, NVME_TIMEOUT, data, out _)
                && NvmeIdentifyCommand.IsAnswered(data),
            COMMAND_TYPE.CMD_TYPE_NVME_REALTEK_BASIC =>
                ScsiPassthrough.Send(handle, RealtekNvmeCommand.BuildBasicDataInCdb(NvmeIdentifyCommand.OPCODE, NvmeIdentifyCommand.CNS_CONTROLLER, NVME_IDENTIFY_SIZE), ScsiPassthrough.SCSI_IOCTL_DATA_IN, data, NVME_TIMEOUT).Succeeded
                && NvmeIdentifyCommand.IsAnswered(data),
            _ => false,
        };
        return answered ? data : null;
    }

    /// <summary>
    /// Identify Namespace of namespace 1 through the first framing of the bridge that answers.
    /// </summary>
    public static bool TryGetNVMeIdentifyNamespaceThroughUsb(int physicalDriveId, UsbNvmeBridgeVendors bridge, out byte[] data)
        => TryDataIn(physicalDriveId, bridge, NvmeIdentifyCommand.OPCODE, 1, NvmeIdentifyCommand.CNS_NAMESPACE, NVME_IDENTIFY_SIZE, out data);

    /// <summary>
    /// The SMART / Health Information log page (02h), 512 bytes.
    /// </summary>
    public static bool TryGetNVMeSmartLogThroughUsb(int physicalDriveId, UsbNvmeBridgeVendors bridge, out byte[] data)
        => TryDataIn(physicalDriveId, bridge, NvmeLogPageCommand.OPCODE, 0xFFFFFFFF, NvmeLogPageCommand.BuildCdw10(logId: 0x02, length: NVME_LOG_SIZE), NVME_LOG_SIZE, out data);

    private static bool TryDataIn(int physicalDriveId, UsbNvmeBridgeVendors bridge, byte opcode, uint namespaceId, uint cdw10, int length, out byte[] data)
    {
        data = null;
        using var handle = DriveIoHandle.Open(physicalDriveId);
        if (!handle.IsOpen)
            return false;

        foreach (var framing in FramingsOf(bridge))
        {
            var buffer = new byte[length];
            bool sent = framing switch
            {
                COMMAND_TYPE.CMD_TYPE_NVME_JMICRON => WinJMicronNvme.SendAdminDataIn(handle, opcode, namespaceId, cdw10, 0, NVME_TIMEOUT, buffer, out _),
                COMMAND_TYPE.CMD_TYPE_NVME_ASMEDIA => WinASMediaNvme.SendAdminDataIn(handle, opcode, namespaceId, cdw10, 0, NVME_TIMEOUT, buffer, out _),
                COMMAND_TYPE.CMD_TYPE_NVME_ASMEDIA_BASIC => ScsiPassthrough.Send(handle, ASMediaNvmeCommand.BuildBasicCdb(opcode, cdw10), ScsiPassthrough.SCSI_IOCTL_DATA_IN, buffer, NVME_TIMEOUT).Succeeded,
                COMMAND_TYPE.CMD_TYPE_NVME_REALTEK => WinRealtekNvme.SendAdminDataIn(handle, opcode, namespaceId, cdw10, 0, NVME_TIMEOUT, buffer, out _),
                COMMAND_TYPE.CMD_TYPE_NVME_REALTEK_BASIC => ScsiPassthrough.Send(handle, RealtekNvmeCommand.BuildBasicDataInCdb(opcode, cdw10, length), ScsiPassthrough.SCSI_IOCTL_DATA_IN, buffer, NVME_TIMEOUT).Succeeded,
                _ => false,
            };
            if (sent && buffer.AsSpan().ContainsAnyExcept((byte)0))
            {
                data = buffer;
                return true;
            }
        }
        return false;
    }

    private static COMMAND_TYPE[] FramingsOf(UsbNvmeBridgeVendors vendors)
    {
        var framings = new List<COMMAND_TYPE>();
        if (vendors.HasFlag(UsbNvmeBridgeVendors.JMicron))
            framings.Add(COMMAND_TYPE.CMD_TYPE_NVME_JMICRON);
        if (vendors.HasFlag(UsbNvmeBridgeVendors.ASMedia))
            framings.AddRange([COMMAND_TYPE.CMD_TYPE_NVME_ASMEDIA, COMMAND_TYPE.CMD_TYPE_NVME_ASMEDIA_BASIC]);
        if (vendors.HasFlag(UsbNvmeBridgeVendors.Realtek))
            framings.AddRange([COMMAND_TYPE.CMD_TYPE_NVME_REALTEK, COMMAND_TYPE.CMD_TYPE_NVME_REALTEK_BASIC]);
        return [.. framings];
    }

    #endregion
}
