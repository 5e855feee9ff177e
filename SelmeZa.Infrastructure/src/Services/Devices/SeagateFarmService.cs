using System.Buffers.Binary;
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Infrastructure.Native.ATA;
using SelmeZa.Infrastructure.Native.ATA.SMART;
using SelmeZa.Infrastructure.Services.Devices.Access;

namespace SelmeZa.Infrastructure.Services.Devices;

/// <summary>
/// Reads the drive information page of a Seagate drive's FARM log (Field Accessible Reliability
/// Metrics, ATA log A6h) and sets it beside what IDENTIFY and SMART say, so a drive whose firmware
/// answers differently from its own reliability log shows up.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class SeagateFarmService(ILogger<SeagateFarmService> logger)
{
    private const byte FARM_LOG = 0xA6;
    // "FARMER"
    private const ulong FARM_SIGNATURE = 0x00004641524D4552;
    private const int SECTOR_SIZE = 512;
    private const byte POWER_CYCLES_ATTRIBUTE = 12;

    // Header fields (QWORDs)
    private const int HEADER_SIGNATURE = 0;
    private const int HEADER_PAGE_SIZE = 5;

    // Drive information page fields (QWORDs)
    private const int INFO_PAGE_NUMBER = 0;
    private const int INFO_SERIAL = 2;
    private const int INFO_CAPACITY = 7;
    private const int INFO_FIRMWARE = 14;
    private const int INFO_POWER_ON_HOURS = 19;
    private const int INFO_POWER_CYCLES = 23;

    // Each field carries "supported" in bit 63 and "valid" in bit 62 above a 56-bit value.
    private const ulong FIELD_VALID = 3UL << 62;
    private const ulong FIELD_VALUE = (1UL << 56) - 1;

    /// <summary>
    /// The FARM drive information, or null where the drive has no FARM log or it can't be read.
    /// </summary>
    public FarmDriveInformation? Read(AtaDrive drive)
    {
        var header = drive.ReadLogExt(FARM_LOG, 0);
        if (header is not { Length: >= SECTOR_SIZE } || (Field(header, HEADER_SIGNATURE) & FIELD_VALUE) != FARM_SIGNATURE)
            return null;

        ulong pageSize = Field(header, HEADER_PAGE_SIZE) & FIELD_VALUE;
        if (pageSize == 0 || pageSize % SECTOR_SIZE != 0 || pageSize / SECTOR_SIZE > ushort.MaxValue)
            return null;

        var page = drive.ReadLogExt(FARM_LOG, (ushort)(pageSize / SECTOR_SIZE));
        if (page is not { Length: >= SECTOR_SIZE } || (Field(page, INFO_PAGE_NUMBER) & FIELD_VALUE) != 1)
        {
            logger.LogDebug("FARM drive information page of {Model} not readable", drive.Passport.Identify.CleanModel());
            return null;
        }

        return new FarmDriveInformation
        {
            Serial = Text(page, INFO_SERIAL),
            Firmware = Text(page, INFO_FIRMWARE),
            CapacityInSectors = Value(page, INFO_CAPACITY),
            PowerOnHours = (long?)Value(page, INFO_POWER_ON_HOURS),
            PowerCycles = (long?)Value(page, INFO_POWER_CYCLES),
            Page = page,
        };
    }

    /// <summary>
    /// The FARM values beside the drive's own: serial and firmware from IDENTIFY, the sector count
    /// behind any HPA, power-on hours and power cycles from SMART.
    /// </summary>
    public static SeagateFarmCheck ToCheck(FarmDriveInformation farm, ATA_IDENTIFY_DEVICE identify, CapacityLimitInfo capacity, AtaSmartReading smart)
    {
        ulong maxLba = capacity is null ? 0 : capacity.NativeMaxLba ?? capacity.CurrentMaxLba;
        ulong sectors = capacity is null ? (ulong)identify.SectorCount() : maxLba + 1;
        long? powerCycles = smart?.Attributes.FirstOrDefault(it => it.Id == POWER_CYCLES_ATTRIBUTE)?.RawValue;
        return new SeagateFarmCheck(farm, identify.CleanSerial(), identify.CleanFirmware(), sectors, smart?.PowerOnHours, powerCycles);
    }

    private static ulong Field(byte[] page, int index) => BinaryPrimitives.ReadUInt64LittleEndian(page.AsSpan(index * 8));

    private static ulong? Value(byte[] page, int index)
    {
        ulong field = Field(page, index);
        return (field & FIELD_VALID) == FIELD_VALID ? field & FIELD_VALUE : null;
    }

    /// <summary>
    /// Text fields hold four characters per QWORD in its low 32 bits, two QWORDs per field, with
    /// the bytes of each word swapped as in IDENTIFY.
    /// </summary>
    private static string? Text(byte[] page, int index)
    {
        if (Value(page, index) is not { } first || Value(page, index + 1) is not { } second)
            return null;
        var bytes = new byte[8];
        BinaryPrimitives.WriteUInt32LittleEndian(bytes, (uint)first);
        BinaryPrimitives.WriteUInt32LittleEndian(bytes.AsSpan(4), (uint)second);
        for (int i = 0; i < bytes.Length; i += 2)
            (bytes[i], bytes[i + 1]) = (bytes[i + 1], bytes[i]);
        var text = System.Text.Encoding.ASCII.GetString(bytes).Trim('\0', ' ');
        return text.Length > 0 ? text : null;
    }
}
