/*
 * Builds fixed DeviceDetails values for a set of model strings, covering ATA hard drives, SATA
 * SSDs and USB flash drives. TryGet looks the model up in the Profiles table and calls the
 * matching factory with the model and the caller's size. ATA factories start from a list of
 * Reading values, patch entries with Replace where needed, turn them into named SMART attributes
 * through Named, and pass them to Ata, which adds identify data, logs, power-on hours and link
 * info. USB profiles skip SMART and go through UsbFlash. The identify and log templates are static
 * readonly objects shared across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Infrastructure.Native.ATA;
using SelmeZa.Infrastructure.Native.ATA.SMART.SmartCraft;

namespace SelmeZa.Infrastructure.Services.Devices.Details;

public static class EmulatedDeviceDetails
{
    /// <summary>
    /// Each constant is both a key in Profiles and the model string that Named passes to the SMART
    /// name lookup; TryGet uses the dictionary's default ordinal comparer, so case and spacing must
    /// match exactly.
    /// </summary>
    public const string HEALTHY_HDD = "SMART Healthy HDD";
    public const string FAILING_HDD = "SMART Failing HDD";
    public const string HPA_LIMITED_HDD = "HPA Limited HDD";
    public const string DCO_LIMITED_HDD = "DCO Limited HDD";
    public const string HPA_DCO_LIMITED_HDD = "HPA and DCO Limited HDD";
    public const string FOUR_KN_HPA_HDD = "4Kn HPA HDD";
    public const string SEAGATE_HDD = "ST2000DM008-2FR102";
    public const string CRUCIAL_SSD = "CT500MX500SSD1";
    public const string UNUSED_ATTRIBUTE_SSD = "BP4 mSATA SSD";
    public const string SAMSUNG_FLASH = "Samsung Flash Drive";
    public const string KINGSTON_FLASH = "Kingston DataTraveler 3.0";
    public const string GENERIC_FLASH = "Generic Flash Disk";

    /// <summary>
    /// Decimal gigabyte, so 1000 * GB is 1,000,000,000,000 bytes; because GB is long, products such
    /// as 8000 * GB are computed in long and cannot overflow int.
    /// </summary>
    private const long GB = 1_000_000_000L;

    /// <summary>
    /// Maps each model string to a factory taking (model, sizeInBytes). Only delegates are stored
    /// here, so although this initializer runs before HealthyLogs, HddIdentify and SsdIdentify in
    /// text order, those fields are set before any factory is invoked. The three USB lambdas ignore
    /// both arguments and return the same settings for any size.
    /// </summary>
    private static readonly Dictionary<string, Func<string, long, DeviceDetails>> Profiles = new()
    {
        [HEALTHY_HDD] = HealthyHdd,
        [FAILING_HDD] = FailingHdd,
        [HPA_LIMITED_HDD] = HpaLimitedHdd,
        [DCO_LIMITED_HDD] = DcoLimitedHdd,
        [HPA_DCO_LIMITED_HDD] = HpaAndDcoLimitedHdd,
        [FOUR_KN_HPA_HDD] = FourKnHpaHdd,
        [SEAGATE_HDD] = SeagateHdd,
        [CRUCIAL_SSD] = CrucialSsd,
        [UNUSED_ATTRIBUTE_SSD] = UnusedAttributeSsd,
        [SAMSUNG_FLASH] = static (_, _) => UsbFlash(new UsbStorageInfo
        {
            VendorId = 0x090C,
            ProductId = 0x1000,
            UsbVersion = 0x0320,
            DeviceRelease = 0x1100,
            CurrentSpeed = UsbSpeed.Super,
            MaxSpeed = UsbSpeed.Super,
            MaxPowerMilliamps = 896,
            Transport = UsbTransport.BulkOnly,
            CommandSetCode = 0x06,
            HubNumber = 1,
            PortNumber = 3,
            ScsiVendor = "Samsung",
            ScsiProduct = "Flash Drive",
            ScsiRevision = "1100",
            IsRemovableMedia = true,
            IsWriteCacheEnabled = false,
            IsWriteProtected = false,
            SupportsUnmap = false,
        }),
        [KINGSTON_FLASH] = static (_, _) => UsbFlash(new UsbStorageInfo
        {
            VendorId = 0x0951,
            ProductId = 0x1666,
            UsbVersion = 0x0300,
            DeviceRelease = 0x0110,
            CurrentSpeed = UsbSpeed.High,
            MaxSpeed = UsbSpeed.Super,
            MaxPowerMilliamps = 500,
            Transport = UsbTransport.BulkOnly,
            CommandSetCode = 0x06,
            HubNumber = 2,
            PortNumber = 1,
            ScsiVendor = "Kingston",
            ScsiProduct = "DataTraveler 3.0",
            ScsiRevision = "PMAP",
            IsRemovableMedia = true,
            IsWriteCacheEnabled = true,
            IsWriteProtected = false,
            SupportsUnmap = false,
        }),
        [GENERIC_FLASH] = static (_, _) => UsbFlash(new UsbStorageInfo
        {
            VendorId = 0x058F,
            ProductId = 0x6387,
            UsbVersion = 0x0200,
            DeviceRelease = 0x0100,
            CurrentSpeed = UsbSpeed.High,
            MaxSpeed = UsbSpeed.High,
            MaxPowerMilliamps = 100,
            Transport = UsbTransport.BulkOnly,
            CommandSetCode = 0x06,
            HubNumber = 1,
            PortNumber = 2,
            ScsiVendor = "Generic",
            ScsiProduct = "Flash Disk",
            ScsiRevision = "8.07",
            IsRemovableMedia = true,
            IsWriteCacheEnabled = false,
            IsWriteProtected = true,
        })
    };

    /// <summary>
    /// A view over the Profiles keys; Profiles is never changed after initialization, so this
    /// always holds the same twelve model strings.
    /// </summary>
    public static IReadOnlyCollection<string> Models => Profiles.Keys;

    /// <summary>
    /// Returns false with null details for a null or unknown model instead of throwing; the null
    /// check matters because Dictionary.TryGetValue throws on a null key. Each successful call
    /// builds a new DeviceDetails, though it may reference the shared identify and log objects.
    /// </summary>
    public static bool TryGet(string model, long sizeInBytes, out DeviceDetails? details)
    {
        if (model is not null && Profiles.TryGetValue(model, out var factory))
        {
            details = factory(model, sizeInBytes);
            return true;
        }

        details = null;
        return false;
    }

    /// <summary>
    /// Stock HDD: 512-byte logical over 4096-byte physical sectors, no capacity limit, and, since
    /// the HDD readings hold neither attribute 177 nor 231, Ata picks HddIdentify and HealthyLogs.
    /// sizeInBytes is unused.
    /// </summary>
    private static DeviceDetails HealthyHdd(string model, long sizeInBytes) =>
        Ata(SectorFormat(512, 4096), capacityLimit: null, Named(model, DriveFamily.Undefined, HddReadings()));

    /// <summary>
    /// Starts from the healthy HDD readings and overwrites six of them by id; every id patched here
    /// already exists in HddReadings, so Replace swaps in place and attribute order matches the
    /// healthy profile.
    /// </summary>
    private static DeviceDetails FailingHdd(string model, long sizeInBytes)
    {
        var readings = HddReadings();
        Replace(readings, new Reading(5, 8, 8, 36, 1288)); // Reallocated Sector Ct
        Replace(readings, new Reading(197, 100, 100, 0, 24)); // Current Pending Sector
        Replace(readings, new Reading(198, 100, 100, 0, 24)); // Offline Uncorrectable
        Replace(readings, new Reading(1, 51, 44, 6, 118326784)); // Read Error Rate
        // TempMinMax(58, 24, 61) packs current 58, minimum 24 and maximum 61 into one raw value.
        Replace(readings, new Reading(190, 40, 35, 45, TempMinMax(58, 24, 61))); // Airflow Temperature
        Replace(readings, new Reading(194, 42, 58, 0, 58)); // Temperature

        // Copies HddIdentify with only the current SATA generation lowered to 2, leaving the
        // shared template untouched; Ata then reports a link at generation 2 of a maximum 3.
        var identify = HddIdentify with
        {
            CurrentSataGeneration = 2,
        };
        // These logs replace HealthyLogs: SMART status not passed, a failed short test carrying a
        // failing LBA that is newer than the passed extended test, and a lifetime maximum of 61
        // against an operating limit of 60.
        var logs = new AtaHealthLogs
        {
            SmartStatusPassed = false,
            SelfTests =
            [
                new AtaSelfTestResult
                {
                    Type = AtaSelfTestType.Short,
                    Outcome = AtaSelfTestOutcome.Failed,
                    StatusCode = 0x07,
                    RemainingPercent = 60,
                    PowerOnHours = 9790,
                    FailingLba = 1204331520L
                },
                new AtaSelfTestResult { Type = AtaSelfTestType.Extended, Outcome = AtaSelfTestOutcome.Passed, PowerOnHours = 9402 },
            ],
            ErrorLog = new AtaErrorLogSummary(5, 9788),
            SctTemperatures = new AtaSctTemperatures
            {
                PowerCycleMin = 31,
                PowerCycleMax = 58,
                LifetimeMin = 17,
                LifetimeMax = 61,
                MaxOperatingLimit = 60,
                OverLimitCount = 42,
            },
            ErcReadTimer = 70,
            ErcWriteTimer = 70,
        };
        // Passing identify and logs explicitly stops Ata from choosing its defaults.
        return Ata(SectorFormat(512, 4096), capacityLimit: null, Named(model, DriveFamily.Undefined, readings), identify, logs);
    }

    /// <summary>
    /// The caller's sizeInBytes goes through unchanged as the first AtaCapacityLimitInfo value,
    /// alongside fixed native and accessible capacities of 1000 GB and no DCO value.
    /// </summary>
    private static DeviceDetails HpaLimitedHdd(string model, long sizeInBytes) =>
        Ata(
            SectorFormat(512, 4096),
            new AtaCapacityLimitInfo(sizeInBytes, NativeCapacityInBytes: 1000 * GB, DcoCapacityInBytes: null, AccessibleCapacityInBytes: 1000 * GB),
            Named(model, DriveFamily.Undefined, HddReadings()));

    /// <summary>
    /// Only the DCO capacity (1000 GB) is set; native and accessible capacities stay null.
    /// </summary>
    private static DeviceDetails DcoLimitedHdd(string model, long sizeInBytes) =>
        Ata(
            SectorFormat(512, 4096),
            new AtaCapacityLimitInfo(sizeInBytes, NativeCapacityInBytes: null, DcoCapacityInBytes: 1000 * GB, AccessibleCapacityInBytes: null),
            Named(model, DriveFamily.Undefined, HddReadings()));

    /// <summary>
    /// Both limits: native and accessible capacities of 750 GB against a DCO capacity of 1000 GB.
    /// </summary>
    private static DeviceDetails HpaAndDcoLimitedHdd(string model, long sizeInBytes) =>
        Ata(
            SectorFormat(512, 4096),
            new AtaCapacityLimitInfo(sizeInBytes, NativeCapacityInBytes: 750 * GB, DcoCapacityInBytes: 1000 * GB, AccessibleCapacityInBytes: 750 * GB),
            Named(model, DriveFamily.Undefined, HddReadings()));

    /// <summary>
    /// 4096-byte logical and physical sectors, with native and accessible capacities of 8000 GB.
    /// </summary>
    private static DeviceDetails FourKnHpaHdd(string model, long sizeInBytes) =>
        Ata(
            SectorFormat(4096, 4096),
            new AtaCapacityLimitInfo(sizeInBytes, NativeCapacityInBytes: 8000 * GB, DcoCapacityInBytes: null, AccessibleCapacityInBytes: 8000 * GB),
            Named(model, DriveFamily.Undefined, HddReadings()));

    private static DeviceDetails SeagateHdd(string model, long sizeInBytes)
    {
        // DriveFamily.SeagatePost2010 makes Named take attribute names and raw formats from that
        // family's map.
        var details = Ata(SectorFormat(512, 4096), null, Named(model, DriveFamily.SeagatePost2010, HddReadings()));
        // Converts the caller's size to 512-byte sectors, truncating any remainder;
        // 2,000,398,934,016 bytes gives 3,907,029,168 sectors.
        var capacityInSectors = (ulong)sizeInBytes / 512UL;
        // PowerOnHours comes from attribute 9 through Ata, which is 9814 with the stock HDD
        // readings.
        var farm = new FarmDriveInformation
        {
            Serial = "ZFL0EMU1",
            Firmware = "SN03",
            CapacityInSectors = capacityInSectors,
            PowerOnHours = details.AtaPowerOnHours,
            PowerCycles = 1204,
        };

        // The check repeats the FARM record's serial, firmware, capacity and hours, but its
        // power-cycle count is 1205 against the record's 1204.
        return details with
        {
            SeagateFarm = new SeagateFarmCheck(
                farm,
                Serial: "ZFL0EMU1",
                Firmware: "SN03",
                CapacityInSectors: capacityInSectors,
                PowerOnHours: details.AtaPowerOnHours,
                PowerCycles: 1205),
        };
    }

    /// <summary>
    /// SsdReadings includes attributes 177 and 231, so Ata selects SsdIdentify.
    /// </summary>
    private static DeviceDetails CrucialSsd(string model, long sizeInBytes) =>
        Ata(SectorFormat(512, 512), capacityLimit: null, Named(model, DriveFamily.SsdCrucial, SsdReadings()));

    /// <summary>
    /// Same SSD readings with attribute 197's raw value raised to 3, named under
    /// DriveFamily.Unknown rather than the Crucial map.
    /// </summary>
    private static DeviceDetails UnusedAttributeSsd(string model, long sizeInBytes)
    {
        var readings = SsdReadings();
        Replace(readings, new Reading(197, 100, 100, 0, 3));
        return Ata(SectorFormat(512, 512), capacityLimit: null, Named(model, DriveFamily.Unknown, readings));
    }

    /// <summary>
    /// Builds a facade over the family's name map, then for each reading looks up name and raw
    /// format by id, model and the fixed revision EMU1. The format parses the raw value into the
    /// parsed value stored beside the raw one. Output order follows the input list.
    /// </summary>
    private static IReadOnlyList<SmartAttributeInfo> Named(string model, DriveFamily family, List<Reading> readings)
    {
        var facade = new SmartIdentifierFacade(new SmartAttributeNameMap(family));
        var result = new List<SmartAttributeInfo>(readings.Count);

        foreach (var reading in readings)
        {
            var name = facade.GetNameByIndex(reading.Id, model, revision: "EMU1");
            var format = facade.GetFormatByIndex(reading.Id, model, revision: "EMU1");
            result.Add(new SmartAttributeInfo(
                reading.Id,
                name,
                reading.Normalized,
                reading.Worst,
                reading.Threshold,
                reading.Raw,
                format.Parse(reading.Raw)));
        }

        return result;
    }

    private static DeviceDetails Ata(
        SectorFormatInfo sectorFormat,
        AtaCapacityLimitInfo? capacityLimit,
        IReadOnlyList<SmartAttributeInfo> attributes,
        AtaDriveInfo? identify = null,
        AtaHealthLogs? logs = null)
    {
        // When no identify is passed, a list containing attribute 177 or 231 is treated as an SSD;
        // every other list gets HddIdentify.
        identify ??= attributes.Any(it => it.Id is 177 or 231)
            ? SsdIdentify
            : HddIdentify;

        // Power-on hours come from attribute 9's raw value and stay null when it is missing. Only
        // the low 32 bits are kept below, so 9814 stays 9814 while bits above bit 31 would be
        // dropped. Security flags mirror identify, so both SSD profiles report frozen.
        var powerOnHours = attributes.FirstOrDefault(it => it.Id == 9)?.RawValue;
        return new DeviceDetails
        {
            Availability = DetailsAvailability.Full,
            LimitationReason = LimitationReason.None,
            IsNvmeDevice = false,
            SectorFormat = sectorFormat,
            SmartAttributes = attributes,
            AtaCapacityLimit = capacityLimit,
            Ata = identify,
            IsSecurityFrozen = identify.IsSecurityFrozen,
            IsSecurityLocked = identify.IsSecurityLocked,
            AtaPowerOnHours = powerOnHours is null ? null : powerOnHours.Value & 0xFFFFFFFFL,
            AtaLogs = logs ?? HealthyLogs,
            Link = new LinkInfo
            {
                Kind = LinkKind.Sata,
                CurrentGeneration = identify.CurrentSataGeneration,
                MaxGeneration = identify.MaxSataGeneration,
            },
        };
    }

    /// <summary>
    /// USB profiles report Limited availability and leave SMART attributes, ATA identify and logs
    /// unset, with sectors fixed at 512/512. The hardware id uses four-digit uppercase hex, so
    /// VendorId 0x090C and ProductId 0x1000 give USB\VID_090C&amp;PID_1000.
    /// </summary>
    private static DeviceDetails UsbFlash(UsbStorageInfo usb) =>
        new()
        {
            Availability = DetailsAvailability.Limited,
            LimitationReason = LimitationReason.NotNvmeDevice,
            SectorFormat = new SectorFormatInfo
            {
                LogicalSectorSize = 512,
                PhysicalSectorSize = 512,
                Supports4KFormat = false,
                IsReportedByBridge = false,
            },
            Link = new LinkInfo { Kind = LinkKind.Usb },
            Location = new DeviceLocation
            {
                Kind = LocationKind.Usb,
                HardwareId = $@"USB\VID_{usb.VendorId:X4}&PID_{usb.ProductId:X4}",
                PortNumber = usb.PortNumber
            },
            Usb = usb
        };

    /// <summary>
    /// For ATA profiles both format flags are always false; only the two sizes vary.
    /// </summary>
    private static SectorFormatInfo SectorFormat(int logical, int physical) =>
        new()
        {
            LogicalSectorSize = logical,
            PhysicalSectorSize = physical,
            Supports4KFormat = false,
            IsReportedByBridge = false
        };

    /// <summary>
    /// Returns a new list on each call, so Replace in one profile never changes another. Attribute
    /// 190 packs temperatures through TempMinMax, and the raw values of 241 and 242 exceed 32 bits
    /// and need long.
    /// </summary>
    private static List<Reading> HddReadings() =>
    [
        new(1, 118, 99, 6, 178453016),
        new(3, 98, 97, 0, 7000),
        new(4, 100, 100, 20, 412),
        new(5, 100, 100, 36, 0),
        new(7, 84, 60, 30, 258492331),
        new(9, 89, 89, 0, 9814),
        new(10, 100, 100, 97, 0),
        new(12, 99, 99, 20, 843),
        new(184, 100, 100, 99, 0),
        new(187, 100, 100, 0, 0),
        new(188, 100, 99, 0, 0),
        new(190, 68, 58, 45, TempMinMax(32, 18, 45)),
        new(193, 96, 96, 0, 9128),
        new(194, 32, 42, 0, 32),
        new(197, 100, 100, 0, 0),
        new(198, 100, 100, 0, 0),
        new(199, 200, 200, 0, 0),
        new(240, 100, 253, 0, 8123),
        new(241, 100, 253, 0, 34_567_890_123),
        new(242, 100, 253, 0, 51_234_567_890),
    ];

    /// <summary>
    /// Also a new list on each call; attributes 177 and 231 here are what make Ata choose
    /// SsdIdentify.
    /// </summary>
    private static List<Reading> SsdReadings() =>
    [
        new(5, 100, 100, 10, 0),
        new(9, 97, 97, 0, 4271),
        new(12, 99, 99, 0, 1204),
        new(177, 94, 94, 0, 68),
        new(179, 100, 100, 10, 0),
        new(181, 100, 100, 10, 0),
        new(182, 100, 100, 10, 0),
        new(194, 66, 52, 0, 34),
        new(197, 100, 100, 0, 0),
        new(199, 100, 100, 0, 0),
        new(231, 94, 94, 5, 94),
        new(241, 99, 99, 0, 18_442_310_144),
    ];

    /// <summary>
    /// Puts current in bits 0-7, min in bits 8-15 and max in bits 16-23; TempMinMax(32, 18, 45) is
    /// 32 + 18*256 + 45*65536 = 2953760.
    /// </summary>
    private static long TempMinMax(byte current, byte min, byte max) => current | ((long)min << 8) | ((long)max << 16);

    /// <summary>
    /// Overwrites the first reading with the same id, or appends when none exists, so a new id ends
    /// up at the end of the list.
    /// </summary>
    private static void Replace(List<Reading> readings, Reading reading)
    {
        var index = readings.FindIndex(it => it.Id == reading.Id);
        if (index >= 0)
            readings[index] = reading;
        else
            readings.Add(reading);
    }

    /// <summary>
    /// Ata uses these default logs when a profile passes none; the same instance is shared by every
    /// such DeviceDetails.
    /// </summary>
    private static readonly AtaHealthLogs HealthyLogs = new()
    {
        SmartStatusPassed = true,
        SelfTests =
        [
            new AtaSelfTestResult { Type = AtaSelfTestType.Extended, Outcome = AtaSelfTestOutcome.Passed, PowerOnHours = 4790 },
            new AtaSelfTestResult { Type = AtaSelfTestType.Short, Outcome = AtaSelfTestOutcome.Passed, PowerOnHours = 4512 },
            new AtaSelfTestResult { Type = AtaSelfTestType.Extended, Outcome = AtaSelfTestOutcome.Passed, PowerOnHours = 3960 },
        ],
        ErrorLog = new AtaErrorLogSummary(0, null),
        SctTemperatures = new AtaSctTemperatures
        {
            PowerCycleMin = 28,
            PowerCycleMax = 42,
            LifetimeMin = 21,
            LifetimeMax = 48,
            MaxOperatingLimit = 65,
            OverLimitCount = 0,
        },
        ErcReadTimer = 70,
        ErcWriteTimer = 70,
    };

    /// <summary>
    /// Shared HDD identify template; FailingHdd derives its own copy with with rather than changing
    /// this one.
    /// </summary>
    private static readonly AtaDriveInfo HddIdentify = new()
    {
        Firmware = "81.00A81",
        RotationRate = 5400,
        IsSmartSupported = true,
        IsSmartEnabled = true,
        MajorVersionBit = 10,
        SataRevisionBit = 6,
        MaxSataGeneration = 3,
        CurrentSataGeneration = 3,
        IsNcqSupported = true,
        NcqQueueDepth = 32,
        IsWriteCacheSupported = true,
        IsWriteCacheEnabled = true,
        IsReadLookAheadSupported = true,
        IsReadLookAheadEnabled = true,
        IsPuisSupported = true,
        IsApmSupported = true,
        IsApmEnabled = true,
        ApmLevel = 128,
        IsSctSupported = true,
        IsSctErrorRecoveryControlSupported = true,
        IsSctFeatureControlSupported = true,
        IsSecuritySupported = true,
        IsEnhancedEraseSupported = true,
        SecurityEraseMinutes = 412,
        EnhancedSecurityEraseMinutes = 412,
        IsSanitizeSupported = true,
        IsSanitizeOverwriteSupported = true,
        IsHpaSupported = true,
    };

    /// <summary>
    /// Marks security as frozen, and Ata copies that flag into IsSecurityFrozen for both SSD
    /// profiles.
    /// </summary>
    private static readonly AtaDriveInfo SsdIdentify = new()
    {
        Firmware = "SVT02B6Q",
        RotationRate = 1,
        IsSmartSupported = true,
        IsSmartEnabled = true,
        MajorVersionBit = 11,
        SataRevisionBit = 8,
        MaxSataGeneration = 3,
        CurrentSataGeneration = 3,
        IsNcqSupported = true,
        NcqQueueDepth = 32,
        IsTrimSupported = true,
        IsDeterministicReadAfterTrim = true,
        IsZeroesReadAfterTrim = true,
        IsWriteCacheSupported = true,
        IsWriteCacheEnabled = true,
        IsSctSupported = true,
        IsSctDataTablesSupported = true,
        IsSecuritySupported = true,
        IsSecurityFrozen = true,
        IsEnhancedEraseSupported = true,
        SecurityEraseMinutes = 2,
        EnhancedSecurityEraseMinutes = 2,
        IsSanitizeSupported = true,
        IsSanitizeBlockEraseSupported = true,
        IsSanitizeCryptoScrambleSupported = true,
        IsHpaSupported = true,
    };

    /// <summary>
    /// One SMART attribute row before naming: id, normalized, worst and threshold values, and the
    /// raw value, which Named later parses with the family's format.
    /// </summary>
    private readonly record struct Reading(byte Id, long Normalized, long Worst, long Threshold, long Raw);
}
