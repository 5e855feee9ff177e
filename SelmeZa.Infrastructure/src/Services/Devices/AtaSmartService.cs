/*
 * Reads the SMART attribute and threshold tables, then names and formats each attribute through a
 * map chosen by the detected drive family. From these it derives power-on hours and the host bytes
 * written and read. Power-on hours must pass a plausibility check; when they fail, attribute 9 is
 * shown as a plain number instead of through its format. Host byte totals come from attributes 241
 * and 242, scaled by a unit word found in their mapped names.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Infrastructure.Native.ATA;
using SelmeZa.Infrastructure.Native.ATA.SMART;
using SelmeZa.Infrastructure.Native.ATA.SMART.SmartCraft;
using SelmeZa.Infrastructure.Services.Devices.Access;
using System.Globalization;
using System.Runtime.Versioning;

namespace SelmeZa.Infrastructure.Services.Devices;

[SupportedOSPlatform("windows")]
public class AtaSmartService(ILogger<AtaSmartService> logger, AtaDriveFamilyService driveFamilyService) {

    private ILogger<AtaSmartService> __Logger = logger;
    private AtaDriveFamilyService __DriveFamilyService = driveFamilyService;

    private const byte TOTAL_WRITTEN_ATTRIBUTE = 241;
    private const byte TOTAL_READ_ATTRIBUTE = 242;
    private const byte POWER_ON_HOURS_ATTRIBUTE = 9;

    // Twenty years; a higher count means the raw value has another unit
    private const long MAX_PLAUSIBLE_POWER_ON_HOURS = 20 * 365 * 24;
    /// <summary>
    /// Used by the zero-hour check: a low raw value of 3600 or more paired with zero hours is
    /// rejected.
    /// </summary>
    private const long SECONDS_PER_HOUR = 3600;

    public AtaSmartReading? ReadSmart(AtaDrive drive) {
        byte[]? attributes = drive.SmartReadData();
        byte[]? thresholds = drive.SmartReadThresholds();

        // Both tables are required, because each reading carries its threshold beside its values.
        if (attributes == null || thresholds == null) {
            __Logger.LogDebug(
                "Failed to read SMART attribute table for {Model}",
                drive.Passport.Identify.CleanModel()
            );

            return null;
        }

        ATA_IDENTIFY_DEVICE identify = drive.Passport.Identify;
        SmartIdentifierFacade identifierFacade = CreateIdentifierFacade(in identify);

        IReadOnlyDictionary<byte, SmartAttributeReading> readings = SmartTableParser.Parse(attributes, thresholds);
        // Hours are worked out before interpretation, because Interpret uses them to decide how
        // attribute 9 is shown.
        long? powerOnHours = GetPowerOnHours(in identify, identifierFacade, readings);
        IReadOnlyList<InterpretedSmartAttribute> interpreted = Interpret(
            in identify,
            identifierFacade,
            readings,
            powerOnHours
        );

        return new AtaSmartReading(
            attributes,
            thresholds,
            interpreted,
            powerOnHours,
            HostWrittenBytes: ToBytes(interpreted, TOTAL_WRITTEN_ATTRIBUTE),
            HostReadBytes: ToBytes(interpreted, TOTAL_READ_ATTRIBUTE)
        );
    }

    private SmartIdentifierFacade CreateIdentifierFacade(in ATA_IDENTIFY_DEVICE identify) {
        SmartAttributeNameMap nameMap = new(__DriveFamilyService.DetectFamily(in identify));

        return new SmartIdentifierFacade(nameMap);
    }

    private static IReadOnlyList<InterpretedSmartAttribute> Interpret(
        in ATA_IDENTIFY_DEVICE identify,
        SmartIdentifierFacade identifierFacade,
        IReadOnlyDictionary<byte, SmartAttributeReading> readings,
        long? powerOnHours
    ) {
        string model = identify.CleanModel();
        string fwRev = identify.CleanFirmware();

        List<InterpretedSmartAttribute> attributes = new(readings.Count);

        // The output follows the dictionary's enumeration order, with one entry per parsed
        // attribute.
        foreach (SmartAttributeReading reading in readings.Values) {
            string name = identifierFacade.GetNameByIndex(reading.Id, model, fwRev);
            RawFormat format = identifierFacade.GetFormatByIndex(reading.Id, model, fwRev);
            // Example: a raw value of 0x0000_0001_0000_1C20 keeps 0x1C20 and shows as 7,200 under
            // an en-US culture.
            string rawFormat = reading.Id == POWER_ON_HOURS_ATTRIBUTE && powerOnHours == null
                // Without a known unit, the lower 32 bits are shown as a plain number
                ? (reading.Raw & 0xFFFFFFFF).ToString("N0", CultureInfo.CurrentCulture)
                : format.Parse(reading.Raw);

            attributes.Add(new InterpretedSmartAttribute(
                reading.Id,
                name,
                reading.Normalized,
                reading.Worst,
                reading.Threshold,
                reading.Raw,
                rawFormat
            ));
        }

        return attributes;
    }

    /// <summary>
    /// Discards the power-on hours picked up blindly outside the plausible range.
    /// </summary>
    public static long? ToPlausiblePowerOnHours(long? hours, long raw) {
        // Lower 32 bits of the raw value
        long rawSeconds = raw & 0xFFFFFFFF;

        // A null hours value matches neither check and is returned as null. The cap works out to
        // 175,200 hours.
        bool isImplausible = hours is < 0 or > MAX_PLAUSIBLE_POWER_ON_HOURS;
        // Example: 0 hours with a low raw value of 7200 is rejected, while 0 hours with 1800 is
        // kept as 0.
        bool isInCorrectUnit = hours == 0 && rawSeconds >= SECONDS_PER_HOUR;

        return isImplausible || isInCorrectUnit ? null : hours;
    }

    private long? GetPowerOnHours(
        in ATA_IDENTIFY_DEVICE identify,
        SmartIdentifierFacade identifierFacade,
        IReadOnlyDictionary<byte, SmartAttributeReading> readings
    ) {
        try {
            long? hours = identifierFacade.GetPowerOnHours(identify, readings);
            // A missing attribute 9 gives a raw value of 0, which leaves only the range check able
            // to reject.
            long raw = readings.TryGetValue(POWER_ON_HOURS_ATTRIBUTE, out var reading) ? reading.Raw : 0;
            long? safeHours = ToPlausiblePowerOnHours(hours, raw);

            // Logged only when a value existed and was discarded, not when the facade returned
            // none.
            if (safeHours == null && hours.HasValue) {
                __Logger.LogDebug(
                    "Power-on hours of {Model}: unknown unit. Hours => {Hours}, Raw => {Raw}",
                    identify.CleanModel(),
                    hours,
                    raw
                );
            }

            return safeHours;
        } catch (Exception ex) {
            // Any exception from the facade is logged at debug level and leaves the hours null.
            __Logger.LogDebug(ex, "Power-on hours format is not known for {Model}", identify.CleanModel());
        }

        return null;
    }

    public static long? ToBytes(IReadOnlyList<InterpretedSmartAttribute> attributes, byte id) {
        // Takes the first attribute with this id; with no such attribute, or no known unit word in
        // its name, the total is null.
        InterpretedSmartAttribute? attribute = attributes.FirstOrDefault(it => it.Id == id);

        if (attribute == null || GetUnitInBytes(attribute.Name) is not long unit) {
            return null;
        }

        // Example: a raw value of 10 with a GiB unit gives 10 × 1,073,741,824 = 10,737,418,240
        // bytes.
        return attribute.RawValue * unit;
    }

    /// <summary>
    /// Returns the size, in bytes, of the unit named in the attribute name.
    /// </summary>
    private static long? GetUnitInBytes(string name) {
        // Names are split on spaces and underscores, so a unit word must stand alone. Matching
        // ignores case, and a name holding several unit words takes 32MiB first, then GiB, then
        // MiB.
        string[] words = name.Split([' ', '_'], StringSplitOptions.RemoveEmptyEntries);

        return words.Any(it => it.Equals("32MiB", StringComparison.OrdinalIgnoreCase))
            ? 1024L * 1024 * 32
            : words.Any(it => it.Equals("GiB", StringComparison.OrdinalIgnoreCase))
                ? 1024L * 1024 * 1024
                : words.Any(it => it.Equals("MiB", StringComparison.OrdinalIgnoreCase))
                    ? 1024L * 1024
                    : null;
    }

}
