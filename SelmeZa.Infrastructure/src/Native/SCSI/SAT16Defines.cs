namespace SelmeZa.Infrastructure.Native.SCSI;

public readonly record struct AtaBridgeCommand(
    byte Command,
    byte Feature,
    byte SectorCount,
    byte LbaLow,
    byte LbaMid,
    byte LbaHigh,
    byte Device,
    bool IsDataIn,
    uint DataTransferLength,
    bool NeedRegisters = false,
    bool IsExtended = false,
    byte Feature48 = 0,
    byte SectorCount48 = 0,
    byte LbaLow48 = 0,
    byte LbaMid48 = 0,
    byte LbaHigh48 = 0,
    byte[]? DataOut = null,
    uint? TimeoutSeconds = null,
    bool ChecksScsiStatus = false);

/// <summary>
/// The ATA return registers reported back through SAT ATA PASS-THROUGH.
/// </summary>
public readonly record struct AtaReturnRegisters(
    byte Error, byte SectorCount,
    byte LbaLow, byte LbaMid, byte LbaHigh,
    byte Device, byte Status, bool Extended,
    byte SectorCountExt, byte LbaLowExt,
    byte LbaMidExt, byte LbaHighExt)
{
    /// <summary>
    /// Only the low nibble of Device supplies bits 24-27. For example, Device 0xE5 with LbaLow 0x01
    /// and the other bytes zero gives 0x05000001.
    /// </summary>
    public ulong ToLba28()
        => LbaLow | ((ulong)LbaMid << 8) | ((ulong)LbaHigh << 16) | ((ulong)(Device & 0x0F) << 24);
    /// <summary>
    /// The Ext bytes supply bits 24-47, so this is only meaningful when the Ext fields were
    /// actually filled in.
    /// </summary>
    public ulong ToLba48()
        => LbaLow | ((ulong)LbaMid << 8) | ((ulong)LbaHigh << 16) |
           ((ulong)LbaLowExt << 24) | ((ulong)LbaMidExt << 32) | ((ulong)LbaHighExt << 40);
    /// <summary>
    /// Bit 0 of Status is the ERR/CHK bit.
    /// </summary>
    public bool Failed => (Status & 0x01) != 0;
    public bool Aborted => (Error & 0x04) != 0;
    /// <summary>
    /// The abort wording takes precedence whenever ABRT is set, whatever else the status shows.
    /// </summary>
    public string Describe()
        => Aborted
            ? $"the drive aborted the command, status 0x{Status:X2}, error 0x{Error:X2}"
            : $"the drive failed the command, status 0x{Status:X2}, error 0x{Error:X2}";

    public const int RETURN_RESPONSE_LENGTH = 14;

    // ATA status/error bits the drive reports: CHK in the status register and ABRT in the error register.
    private const byte STATUS_ERROR_BIT = 0x01;
    private const byte ERROR_ABORT_BIT = 0x04;

    // Current and deferred SCSI sense response codes supported by ATA return registers.
    private const byte DESCRIPTOR_SENSE_CURRENT = 0x72;
    private const byte DESCRIPTOR_SENSE_DEFERRED = 0x73;
    private const byte FIXED_SENSE_CURRENT = 0x70;
    private const byte FIXED_SENSE_DEFERRED = 0x71;
    /// <summary>
    /// 22 is the 8-byte descriptor header plus the 14-byte ATA Status Return descriptor. Fixed-format
    /// sense needs only FIXED_ASC_OFFSET + 2 bytes, as every index read there reaches byte 13 at most.
    /// </summary>
    private const int MINIMUM_SENSE_LENGTH = 22;

    // Descriptor sense has an eight-byte header, so the ATA Status Return descriptor begins at byte 8.
    private const int DESCRIPTOR_OFFSET = 8;
    private const byte ATA_RETURN_DESCRIPTOR = 0x09;
    private const byte ATA_RETURN_DESCRIPTOR_LENGTH = 12;

    // Fixed sense: information field, command-specific information and ASC/ASCQ offsets, and the flags
    // held in the first command-specific byte.
    private const int FIXED_INFORMATION_OFFSET = 3;
    private const int FIXED_COMMAND_SPECIFIC_OFFSET = 8;
    private const int FIXED_ASC_OFFSET = 12;
    private const byte ATA_PASSTHROUGH_INFORMATION_ASC = 0x00;
    private const byte ATA_PASSTHROUGH_INFORMATION_ASCQ = 0x1D;
    private const byte EXTEND_FLAG = 0x80;
    private const byte SECTOR_COUNT_EXT_FLAG = 0x40;
    private const byte LBA_EXT_FLAG = 0x20;

    /// <summary>
    /// Reads the ATA return registers from fixed or descriptor format sense data.
    /// </summary>
    public static bool TryParse(byte[]? senseData, out AtaReturnRegisters registers)
    {
        registers = default;
        if (senseData is null || senseData.Length < FIXED_ASC_OFFSET + 2)
        {
            return false;
        }

        // Current and deferred sense share a layout.
        byte responseCode = (byte)(senseData[0] & 0x7F);
        // Any other response code returns false. Only the descriptor at byte 8 is examined, so a
        // return descriptor placed later in the list is not found.
        return responseCode is FIXED_SENSE_CURRENT or FIXED_SENSE_DEFERRED
            ? TryParseFixed(senseData, out registers)
            : responseCode is DESCRIPTOR_SENSE_CURRENT or DESCRIPTOR_SENSE_DEFERRED &&
              senseData.Length >= MINIMUM_SENSE_LENGTH && TryParseDescriptor(senseData, DESCRIPTOR_OFFSET, out registers);
    }

    /// <summary>
    /// Reads a fixed 14-byte ATA Status Return IOCTL response.
    /// </summary>
    public static bool TryParseReturnResponse(byte[]? response, out AtaReturnRegisters registers)
    {
        registers = default;
        // The length must be exactly 14, and the descriptor is read from offset 0 with no sense
        // header in front of it.
        return response is not null && response.Length == RETURN_RESPONSE_LENGTH &&
            TryParseDescriptor(response, 0, out registers);
    }

    /// <summary>
    /// Whether SAT marks a fixed-format return as carrying only low-order register bytes.
    /// </summary>
    /// <param name="senseData">Sense data returned with the check condition.</param>
    /// <returns>True if the form cannot include LBA48, false otherwise.</returns>
    public static bool HidesExtendedRegisters(byte[]? senseData)
    {
        // Short, null or descriptor-format sense returns false. False therefore does not mean the
        // extended registers are present.
        if (senseData is null || senseData.Length < FIXED_ASC_OFFSET + 2)
        {
            return false;
        }

        int responseCode = senseData[0] & 0x7F;
        return (responseCode == FIXED_SENSE_CURRENT || responseCode == FIXED_SENSE_DEFERRED) &&
            HasPassthroughInformation(senseData) && AreExtendedRegistersHidden(senseData[FIXED_COMMAND_SPECIFIC_OFFSET]);
    }

    private static bool TryParseDescriptor(byte[] data, int offset, out AtaReturnRegisters registers)
    {
        registers = default;
        // A wrong descriptor code or length leaves registers at default and returns false.
        if (data[offset] != ATA_RETURN_DESCRIPTOR ||
            data[offset + 1] != ATA_RETURN_DESCRIPTOR_LENGTH)
        {
            return false;
        }

        byte flags = data[offset + 2];
        // Descriptor offsets resolve to Error at +3, Sector Count at +5, LBA Low/Mid/High at
        // +7/+9/+11, Device at +12 and Status at +13. The Ext bytes sit one below each: +4, +6, +8
        // and +10. Bit 0 of the flags byte at +2 is Extend.
        registers = new AtaReturnRegisters(
            data[offset + FIXED_INFORMATION_OFFSET],
            data[offset + FIXED_ASC_OFFSET - 7],
            data[offset + 7],
            data[offset + FIXED_ASC_OFFSET - 3],
            data[offset + FIXED_ASC_OFFSET - 1],
            data[offset + FIXED_ASC_OFFSET],
            data[offset + 13],
            (flags & 0x01) != 0,
            data[offset + FIXED_COMMAND_SPECIFIC_OFFSET - 4],
            data[offset + 6],
            data[offset + 8],
            data[offset + 10]);
        return true;
    }

    private static bool HasPassthroughInformation(byte[] senseData)
        => senseData[FIXED_ASC_OFFSET] == ATA_PASSTHROUGH_INFORMATION_ASC &&
           senseData[FIXED_ASC_OFFSET + 1] == ATA_PASSTHROUGH_INFORMATION_ASCQ;

    private static bool AreExtendedRegistersHidden(byte flags)
        // A fixed return omits the high-order bytes, so it cannot return extended results. The response marks that
        // omission with the Extend flag together with the Sector Count Ext and LBA Ext flags.
        => (flags & EXTEND_FLAG) != 0 && (flags & (SECTOR_COUNT_EXT_FLAG | LBA_EXT_FLAG)) != 0;

    private static bool TryParseFixed(byte[] senseData, out AtaReturnRegisters registers)
    {
        registers = default;
        if (!HasPassthroughInformation(senseData))
        {
            return false;
        }

        byte flags = senseData[FIXED_COMMAND_SPECIFIC_OFFSET];
        bool extended = (flags & EXTEND_FLAG) != 0;
        // When the Extend flag is set and either Ext flag is set, the low-order bytes alone cannot
        // be trusted as the full result, so nothing is returned. Callers can tell this case apart
        // through HidesExtendedRegisters.
        if (AreExtendedRegistersHidden(flags))
        {
            return false;
        }

        // The fixed format carries no high-order register bytes.
        registers = new AtaReturnRegisters(
            senseData[FIXED_INFORMATION_OFFSET],
            senseData[6], // Sector Count
            senseData[9], // LBA Low
            senseData[10], // LBA Mid
            senseData[11], // LBA High
            senseData[5], // Device
            senseData[4], // Status
            extended,
            0, 0, 0, 0);
        return true;
    }
}
