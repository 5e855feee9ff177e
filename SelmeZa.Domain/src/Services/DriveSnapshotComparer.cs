/*
 * Compares two snapshots of one drive and turns their readings into comparison rows, each carrying
 * a change kind and a tone. Compare puts the snapshots in time order and picks one of three row
 * builders (USB, ATA or NVMe) from the data the snapshots hold. It then splits the rows into
 * changed and unchanged lists. The builders share a small set of row helpers: Counter, Gauge,
 * Setting, Temperature, Text and NotAvailable. NotAvailable returns null when neither side has a
 * value, and the NVMe and USB builders drop those nulls before returning.
 */
namespace SelmeZa.Domain.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using SelmeZa.Domain.Entities.Comparison;
using SelmeZa.Domain.Entities.DB.Snapshots;
using SelmeZa.Domain.Entities.Details;


// Compares two snapshots of the same drive and sorts the readings into changed
// and unchanged rows, each with a tone for the direction of the change.
public static class DriveSnapshotComparer
{
    // NVMe data unit - counters are 128-bit counts of 512,000-byte units.
    public const long DATA_UNIT_IN_BYTES = 512000;

    // NVMe temperatures are reported in Kelvin.
    private const int KELVIN_OFFSET = 273;

    // The current ATA temperature is kept in the low byte of the raw value.
    private const int ATA_TEMPERATURE_BYTE_MASK = 0xFF;

    // Well-known ATA attribute ids.
    private const byte ATA_REALLOCATED_SECTORS = 5;
    /// <summary>
    /// These ids are matched in CompareAtaAttribute's switch; any id not listed there gets a plain
    /// Normalized row.
    /// </summary>
    private const byte ATA_POWER_ON_HOURS = 9;
    private const byte ATA_POWER_CYCLES = 12;
    private const byte ATA_WEAR_LEVELING = 177;
    private const byte ATA_SSD_LIFE_LEFT = 231;
    private const byte ATA_MEDIA_WEAROUT = 233;
    private const byte ATA_REPORTED_UNCORRECTABLE = 187;

    // Temperature
    private const byte ATA_TEMPERATURE = 194;
    private const byte ATA_CURRENT_PENDING = 197;
    private const byte ATA_OFFLINE_UNCORRECTABLE = 198;
    private const byte ATA_UDMA_CRC_ERRORS = 199;
    private const byte ATA_TOTAL_WRITTEN = 241;
    private const byte ATA_TOTAL_READ = 242;


    /// <summary>
    /// Converting to UTC puts both snapshots in one time base for ordering and for Elapsed. A Utc
    /// value is returned as it is, while an Unspecified or Local value is treated as local time.
    /// </summary>
    static DateTime ReadAt( DriveSnapshotEntity snapshot )
    {
        return snapshot.ReadAtUtc.ToUniversalTime();
    }


    /// <summary>
    /// Either argument order gives the same result, because the earlier snapshot always becomes A
    /// and the later one becomes B. A null argument throws ArgumentNullException.
    /// </summary>
    public static DriveComparison Compare( DriveSnapshotEntity first, DriveSnapshotEntity second )
    {
        ArgumentNullException.ThrowIfNull( first );
        ArgumentNullException.ThrowIfNull( second );

        DriveSnapshotEntity a, b;
        // With `<=`, snapshots read at the same instant keep their argument order, so first stays
        // A.
        if( ReadAt( first ) <= ReadAt( second ) )
        {
            a = first;
            b = second;
        }
        else
        {
            a = second;
            b = first;
        }

        // The ATA path needs both sides to have no NVMe health and at least one side to have ATA
        // attributes. The USB path needs no NVMe health, no ATA path, and USB state on at least
        // one side. Everything else goes to NVMe, including a pair where only one side has NVMe
        // health; most of its rows then come out as NotAvailable. AtaAttributes is read without a
        // null check on both snapshots.
        var atasnap = a.NvmeHealth == null && b.NvmeHealth == null && (a.AtaAttributes.Count > 0 || b.AtaAttributes.Count > 0);
        var usbSnap = !atasnap && a.NvmeHealth == null && b.NvmeHealth == null && (a.Usb != null || b.Usb != null);
        var rows    = usbSnap     ? CompareUsb( a, b )
                    : atasnap ? CompareAta( a, b )
                    :           CompareNvme( a.NvmeHealth, b.NvmeHealth );
        // Elapsed is never negative because of the ordering above. ChangedRows holds every row
        // that is not Unchanged, so NotAvailable, CounterReset and RolledBack rows land there too.
        return new DriveComparison
        {
            A = a,
            B              = b,
            Elapsed        = ReadAt( b ) - ReadAt( a ),
            VerdictA=a.Health?.Verdict,
            VerdictB = b.Health?.Verdict,
            IdentityChanges = CompareIdentity( a.Identity, b.Identity ),
            ChangedRows    = rows.Where( it => it.Change != ComparisonChange.Unchanged ).ToList(),
            UnchangedRows  = rows.Where( it => it.Change == ComparisonChange.Unchanged ).ToList(),
            IsUsbStorage   = usbSnap,
        };
    }


    /// <summary>
    /// Returns an empty list when neither side has NVMe health. Otherwise it builds the fixed rows
    /// in a set order, appends one row per temperature sensor, and drops the null rows that
    /// NotAvailable produced.
    /// </summary>
    static List<ComparisonRow> CompareNvme( NvmeHealthRecord a, NvmeHealthRecord b )
    {
        if( a == null && b == null )
        {
            return [];
        }

        // There are twenty fixed rows. The data-unit counters are scaled to bytes, so 1,000 units
        // reads as 512,000,000 bytes. Available spare treats a rise as good and a fall as bad,
        // while percentage used treats a rise as bad.
        var rows = new List<ComparisonRow>(20)
        {
            Flags( a, b ),
            Temperature( ComparisonField.CompositeTemperature, Celsius(a?.CompositeTemperature), Celsius(b?.CompositeTemperature) ),
            Percent( ComparisonField.AvailableSpare, a?.AvailableSpare, b?.AvailableSpare, ChangeTone.Good, ChangeTone.Bad ),
            Percent( ComparisonField.PercentageUsed, a?.PercentageUsed, b?.PercentageUsed, ChangeTone.Bad, ChangeTone.Neutral ),
            LifetimeCounter( ComparisonField.DataUnitsRead, a?.DataUnitsRead, b?.DataUnitsRead, ComparisonUnit.Bytes, ChangeTone.Neutral, DATA_UNIT_IN_BYTES ),
            LifetimeCounter( ComparisonField.DataUnitsWritten, a?.DataUnitsWritten, b?.DataUnitsWritten, ComparisonUnit.Bytes, ChangeTone.Neutral, DATA_UNIT_IN_BYTES ),
            LifetimeCounter( ComparisonField.HostReadCommands, a?.HostReadCommands, b?.HostReadCommands, ComparisonUnit.Count, ChangeTone.Neutral ),
            LifetimeCounter( ComparisonField.HostWriteCommands, a?.HostWriteCommands, b?.HostWriteCommands, ComparisonUnit.Count, ChangeTone.Neutral ),
            LifetimeCounter( ComparisonField.ControllerBusyTime, a?.ControllerBusyTimeInMinutes, b?.ControllerBusyTimeInMinutes, ComparisonUnit.Minutes, ChangeTone.Neutral ),
            LifetimeCounter( ComparisonField.PowerOnHours, a?.PowerOnHours, b?.PowerOnHours, ComparisonUnit.Hours, ChangeTone.Neutral ),
            LifetimeCounter( ComparisonField.PowerCycles, a?.PowerCycles, b?.PowerCycles, ComparisonUnit.Count, ChangeTone.Neutral ),
            LifetimeCounter( ComparisonField.UnsafeShutdowns, a?.UnsafeShutdowns, b?.UnsafeShutdowns, ComparisonUnit.Count, ChangeTone.Attention ),
            LifetimeCounter( ComparisonField.MediaErrors, a?.MediaErrors, b?.MediaErrors, ComparisonUnit.Count, ChangeTone.Bad ),
            LifetimeCounter( ComparisonField.ErrorLogEntries, a?.ErrorInformationLogEntries, b?.ErrorInformationLogEntries, ComparisonUnit.Count, ChangeTone.Attention ),
            Counter( ComparisonField.WarningTemperatureTime, a?.WarningTemperatureTime, b?.WarningTemperatureTime, ComparisonUnit.Minutes, ChangeTone.Bad ),
            Counter( ComparisonField.CriticalTemperatureTime, a?.CriticalTemperatureTime, b?.CriticalTemperatureTime, ComparisonUnit.Minutes, ChangeTone.Bad ),
            Counter( ComparisonField.ThermalTransitions1, a?.ThermalManagementTransitionCount1, b?.ThermalManagementTransitionCount1, ComparisonUnit.Count, ChangeTone.Attention ),
            Counter( ComparisonField.ThermalTransitions2, a?.ThermalManagementTransitionCount2, b?.ThermalManagementTransitionCount2, ComparisonUnit.Count, ChangeTone.Attention ),
            Counter( ComparisonField.ThermalTime1, a?.TotalTimeForThermalManagement1InSeconds, b?.TotalTimeForThermalManagement1InSeconds, ComparisonUnit.Seconds, ChangeTone.Attention ),
            Counter( ComparisonField.ThermalTime2, a?.TotalTimeForThermalManagement2InSeconds, b?.TotalTimeForThermalManagement2InSeconds, ComparisonUnit.Seconds, ChangeTone.Attention ),
        };

        // The two sensor lists can differ in length, so the loop runs up to the longer one. Past
        // the end of the shorter list, the element becomes null after Celsius, which makes that
        // side NotAvailable. For example, two sensors on A and three on B give a NotAvailable row
        // for sensor 3.
        var sensorsA = a?.TemperatureSensorsInKelvin?.Count ?? 0;
        var sensorsB = b?.TemperatureSensorsInKelvin?.Count ?? 0;
        for( var index = 0; index < Math.Max( sensorsA, sensorsB ); index++ )
        {
            var celsiusA = Celsius( a?.TemperatureSensorsInKelvin?.ElementAtOrDefault( index ) );
            var celsiusB = Celsius( b?.TemperatureSensorsInKelvin?.ElementAtOrDefault( index ) );
            // A sensor slot that reads zero or is missing on both sides yields no row at all.
            if( celsiusA == null && celsiusB == null ) continue;
            // Index is 1-based, so the first sensor shows as sensor 1.
            rows.Add( Temperature( ComparisonField.TemperatureSensor, celsiusA, celsiusB ) with { Index = index + 1 } );
        }

        // Removes the null rows that NotAvailable returned for fields neither snapshot reported.
        return [.. rows.Where( it => it != null )];
    }


    /// <summary>
    /// Computes which warning bits turned on and which turned off. For example, before 0b0001 and
    /// after 0b0011 give set 0b0010 and cleared 0, so the tone is Bad. When bits are both set and
    /// cleared, Bad wins over Good.
    /// </summary>
    static ComparisonRow Flags( NvmeHealthRecord a, NvmeHealthRecord b )
    {
        if( a == null || b == null )
        {
            // When only one side has health data, this row shows that side's value as
            // NotAvailable.
            return NotAvailable( ComparisonField.CriticalWarning, ComparisonUnit.Flags, a?.CriticalWarning, b?.CriticalWarning );
        }

        var before     = (NvmeCriticalWarnings)a.CriticalWarning;
        var after      = (NvmeCriticalWarnings)b.CriticalWarning;
        var set        = after   & ~before;
        var cleared    = before  & ~after;
        return new ComparisonRow
        {
            Field        = ComparisonField.CriticalWarning,
            Unit         = ComparisonUnit.Flags,
            A            = a.CriticalWarning,
            B            = b.CriticalWarning,
            FlagsSet     = set,
            FlagsCleared = cleared,
            Change       = before == after ? ComparisonChange.Unchanged : ComparisonChange.Changed,
            Tone         = set != 0    ? ChangeTone.Bad
                        : cleared != 0 ? ChangeTone.Good
                        :             ChangeTone.None,
        };
    }
        /// <summary>
        /// A value of 0 K is taken as no reading and becomes null; otherwise 273 is subtracted, so
        /// 310 K becomes 37 °C.
        /// </summary>
        static int? Celsius( int? kelvin )
    {
        return kelvin is { } value and not 0 ? value - KELVIN_OFFSET : null;
    }
    /// <summary>
    /// Rows come out in ascending attribute id, followed by any FARM rows. ToDictionary throws if a
    /// snapshot lists the same attribute id twice.
    /// </summary>
    static List<ComparisonRow> CompareAta( DriveSnapshotEntity a, DriveSnapshotEntity b )
    {
        var attributesA = a.AtaAttributes.ToDictionary( it => it.Id );
        var attributesB = b.AtaAttributes.ToDictionary( it => it.Id );

        // Every attribute either device reports, in one table; an attribute only
        // one snapshot has shows as not available.
        var rows = new List<ComparisonRow>(
            from id in attributesA.Keys.Union( attributesB.Keys ).Order()
            select CompareAtaAttribute( id, attributesA.GetValueOrDefault( id ), attributesB.GetValueOrDefault( id ), a, b ) );
        // The FARM rows are appended after the attribute rows without any null filtering here.
        rows.AddRange(CompareFarm( a.SeagateFarm?.ToCheck(), b.SeagateFarm?.ToCheck() ));
        return rows;
    }

    /// <summary>
    /// Returns no rows when neither side has FARM data. Consistency is encoded as 1 or 0. Its tone
    /// is used only when the value changes, giving Bad if B became inconsistent and Good if B
    /// became consistent.
    /// </summary>
    static IEnumerable<ComparisonRow> CompareFarm( SeagateFarmCheck a, SeagateFarmCheck b )
    {
        if( a == null && b == null )
        {
            return [];
        }

        var consistency = Setting( ComparisonField.FarmCheck, ComparisonUnit.Consistency, a is null ? null : a.IsConsistent ? 1 : 0, b is null ? null : b.IsConsistent ? 1 : 0, b?.IsConsistent == false ? ChangeTone.Bad : ChangeTone.Good );

        return
        [
            Counter( ComparisonField.FarmPowerOnHours, a?.Farm.PowerOnHours, b?.Farm.PowerOnHours, ComparisonUnit.Hours, ChangeTone.Neutral ),
            Counter( ComparisonField.FarmPowerCycles, a?.Farm.PowerCycles, b?.Farm.PowerCycles, ComparisonUnit.Count, ChangeTone.Neutral ),
            consistency,
        ];
    }

    /// <summary>
    /// The id comes from the union of both snapshots' keys, so at least one of a and b is non-null.
    /// The snapshots are passed in so the drive's own interpretation of some raw fields can be
    /// used.
    /// </summary>
    static ComparisonRow CompareAtaAttribute( byte id, AtaAttributeRecord a, AtaAttributeRecord b, DriveSnapshotEntity snapshotA, DriveSnapshotEntity snapshotB )
    {
        ComparisonRow row;
        switch( id )
        {
            // Error and event counters that must not grow during a normal check.
            case ATA_REALLOCATED_SECTORS:
            case ATA_REPORTED_UNCORRECTABLE:
            case ATA_OFFLINE_UNCORRECTABLE:
                // For these ids, any growth in the raw count is marked Bad. A drop in the count
                // goes through Counter's reset or rollback handling.
                row = Counter( ComparisonField.AtaAttribute, a?.RawValue, b?.RawValue, ComparisonUnit.Count, ChangeTone.Bad );
                break;
            case ATA_UDMA_CRC_ERRORS:
                row = Counter( ComparisonField.AtaAttribute, a?.RawValue, b?.RawValue, ComparisonUnit.Count, ChangeTone.Attention );
                break;
            case ATA_POWER_CYCLES:
                row = Counter( ComparisonField.AtaAttribute, a?.RawValue, b?.RawValue, ComparisonUnit.Count, ChangeTone.Neutral );
                break;
            // Power-on time and host traffic come from the snapshot's own
            // interpretation of the raw field.
            case ATA_POWER_ON_HOURS:
                // Uses the snapshot-level interpreted hours instead of the raw field, because the
                // raw layout varies from drive to drive.
                row = Interpreted( snapshotA.AtaPowerOnHours, snapshotB.AtaPowerOnHours, a, b, ComparisonUnit.Hours );
                break;
            case ATA_TOTAL_WRITTEN:
                row = Interpreted( snapshotA.AtaHostWrittenBytes, snapshotB.AtaHostWrittenBytes, a, b, ComparisonUnit.Bytes );
                break;
            case ATA_TOTAL_READ:
                row = Interpreted( snapshotA.AtaHostReadBytes, snapshotB.AtaHostReadBytes, a, b, ComparisonUnit.Bytes );
                break;

            // Wear estimates of wear-leveling devices; higher is healthier.
            case ATA_WEAR_LEVELING:
            case ATA_SSD_LIFE_LEFT:
            case ATA_MEDIA_WEAROUT:
                // These rows compare normalized values rather than raw ones, with a rise marked
                // Good and a fall marked Bad.
                row = Gauge( ComparisonField.AtaAttribute, ComparisonUnit.Normalized, a?.Normalized, b?.Normalized, ChangeTone.Good, ChangeTone.Bad );
                break;
            // A pending sector that grows is the one that goes bad; a cleared
            // one is the drive dealing with it.
            case ATA_CURRENT_PENDING:
                // A raw pending count can fall back, so it is treated as a gauge and not as a
                // counter.
                row = Gauge( ComparisonField.AtaAttribute, ComparisonUnit.Count, a?.RawValue, b?.RawValue, ChangeTone.Bad, ChangeTone.Good );
                break;
            // The current temperature is the low byte of the raw value.
            case ATA_TEMPERATURE:
                // Only the low byte of the raw value is kept. For example, a raw value of 0x1E28
                // gives 0x28, which is 40 °C.
                row = Temperature( ComparisonField.AtaAttribute, a is null ? null : a.RawValue & ATA_TEMPERATURE_BYTE_MASK, b is null ? null : b.RawValue & ATA_TEMPERATURE_BYTE_MASK );
                break;
            default:
                // Any other attribute falls back to its normalized value, which is given a neutral
                // tone.
                row = Normalized( a?.Normalized, b?.Normalized );
                break;
        }

        // The index is the attribute id itself. The name comes from B when B has it, and otherwise
        // from A.
        return row with { Index = id, Name = b?.Name ?? a?.Name };
    }

    // A counter rendered in its drive-given unit; falls back to the raw value
    // when the drive's interpretation is missing.
    static ComparisonRow Interpreted( long? a, long? b, AtaAttributeRecord rawA, AtaAttributeRecord rawB, ComparisonUnit unit )
    {
        // If either side lacks the interpreted value, both sides fall back to their raw values
        // with the Raw unit. This keeps the two sides from being shown in different units.
        return a is null || b is null
            ? Counter( ComparisonField.AtaAttribute, rawA?.RawValue, rawB?.RawValue, ComparisonUnit.Raw, ChangeTone.Neutral )
            : Counter( ComparisonField.AtaAttribute, a, b, unit, ChangeTone.Neutral );
    }

    // Normalized value 1-253 (higher is healthier). A change is reported as-is;
    // whether it is good or bad depends on what the number measures, which the
    // snapshot does not say.
    static ComparisonRow Normalized( long? a, long? b )
    {
        // Both sides are needed for a comparison; if only one side is present, the row is shown as
        // NotAvailable.
        if( a is null || b is null )
        {
            return NotAvailable( ComparisonField.AtaAttribute, ComparisonUnit.Normalized, a, b );
        }

        return new ComparisonRow
        {
            Field  = ComparisonField.AtaAttribute,
            Unit   = ComparisonUnit.Normalized,
            A      = a,
            B      = b,
            Change = a == b ? ComparisonChange.Unchanged : ComparisonChange.Changed,
            Tone   = a == b ? ChangeTone.None : ChangeTone.Neutral,
        };
    }


    /// <summary>
    /// Builds a fixed sequence of rows. Port and VID/PID are packed into single numbers so Setting
    /// can compare them, and rows that neither side reported are dropped.
    /// </summary>
    static List<ComparisonRow> CompareUsb( DriveSnapshotEntity a, DriveSnapshotEntity b )
    {
        var usbA = a.Usb;
        var usbB = b.Usb;
        List<ComparisonRow> rows =
        [
            Switch( ComparisonField.UsbWriteProtection, usbA?.IsWriteProtected, usbB?.IsWriteProtected ),
            // A change in capacity means the device reports a different size - a
            // fake flash drive, or firmware that fell back to a reduced capacity.
            Gauge( ComparisonField.UsbCapacity, ComparisonUnit.Bytes, Size(a), Size(b), ChangeTone.Bad, ChangeTone.Bad ),
            Speed( Known(usbA?.CurrentSpeed), Known(usbB?.CurrentSpeed) ),
            Setting( ComparisonField.UsbPort, ComparisonUnit.UsbPort, Port( usbA ), Port( usbB ), ChangeTone.Neutral ),
            // A changed VID/PID means a different device answered.
            Setting( ComparisonField.UsbVidPid, ComparisonUnit.VidPid, VidPid( usbA ), VidPid( usbB ), ChangeTone.Attention ),
            Text( ComparisonField.UsbScsiRevision, usbA?.ScsiRevision, usbB?.ScsiRevision, ChangeTone.Attention ),
        ];
        return rows
            .Where( it => it != null )
            .ToList();
    }


    // An on/off setting; switching it on is the bad direction.
    static ComparisonRow Switch( ComparisonField field, bool? a, bool? b )
    {
        // Setting builds the row with no tone, and the tone is added afterwards by direction:
        // false to true is Bad, true to false is Good. A null row, where neither side had a value,
        // is returned unchanged.
        var row = Setting( field, ComparisonUnit.OnOff, ToFlag( a ), ToFlag( b ), ChangeTone.None );
        return row?.Change != ComparisonChange.Changed
            ? row
            : row with { Tone = b == true ? ChangeTone.Bad : ChangeTone.Good };
    }


    /// <summary>
    /// Speeds are compared as their numeric enum values. A lower value on B is marked Attention and
    /// a higher one is marked Good.
    /// </summary>
    static ComparisonRow Speed( UsbSpeed? a, UsbSpeed? b )
    {
        // A link that was SuperPlus before counts any faster reading as the
        // same speed.
        if( a == UsbSpeed.SuperPlus && b > a )
        {
            b = a;
        }

        // An Unknown speed has already been turned into null by Known, so it shows up as
        // NotAvailable and not as a change.
        var row = Setting( field: ComparisonField.UsbConnection, ComparisonUnit.UsbSpeed, a is null ? null : (int)a, b is null ? null : (int)b, ChangeTone.None );
        return row?.Change != ComparisonChange.Changed
            ? row
            : row with { Tone = b < a ? ChangeTone.Attention : ChangeTone.Good };
    }


    /// <summary>
    /// The given tone applies only when both values exist and differ. Equal values are Unchanged
    /// with tone None.
    /// </summary>
    static ComparisonRow Setting( ComparisonField field, ComparisonUnit unit, Int128? a, Int128? b, ChangeTone tone )
    {
        if( a is null || b is null )
        {
            return NotAvailable( field, unit, a, b );
        }

        return new ComparisonRow
        {
            Field  = field,
            Unit   = unit,
            A      = a,
            B      = b,
            Change = a == b ? ComparisonChange.Unchanged : ComparisonChange.Changed,
            Tone   = a == b ? ChangeTone.None : tone,
        };
    }


    /// <summary>
    /// Returns null when both strings are empty, so no row is made. If only one is empty, the row
    /// is NotAvailable. Two equal strings give an Unchanged row.
    /// </summary>
    static ComparisonRow Text( ComparisonField field, string a, string b, ChangeTone tone )
    {
        if( string.IsNullOrEmpty( a ) && string.IsNullOrEmpty( b ) )
        {
            return null;
        }

        var row = new ComparisonRow
        {
            Field    = field,
            Unit     = ComparisonUnit.Text,
            TextA    = a,
            TextB    = b,
            Change   = ComparisonChange.Unchanged,
            Tone     = ChangeTone.None,
        };
        if( string.IsNullOrEmpty( a ) || string.IsNullOrEmpty( b ) )
        {
            return row with { Change = ComparisonChange.NotAvailable };
        }

        return a == b ? row : row with { Change = ComparisonChange.Changed, Tone = tone };
    }


    // The size of a USB snapshot, taken from its identity.
    static Int128? Size( DriveSnapshotEntity snapshot )
    {
        // A size of zero or less, a missing identity, or missing USB state all give null, so the
        // capacity row becomes NotAvailable or disappears.
        if( snapshot.Usb is null || snapshot.Identity is not { SizeInBytes: > 0 } identity )
        {
            return null;
        }

        return identity.SizeInBytes;
    }


    static UsbSpeed? Known( UsbSpeed? speed )
    {
        // Unknown is folded into null so that it counts as absent rather than as a speed value.
        return speed is not null and not UsbSpeed.Unknown ? speed : null;
    }


    // Hub and port number as one number.
    static Int128? Port( UsbStateRecord usb )
    {
        // Places the hub number in the bits above the low 16 and the port number in the low 16.
        // For example, hub 2 and port 3 give 0x20003, which is 131075. A port number of 0 is
        // treated as unknown.
        return usb is not null and { PortNumber: > 0 } ? (long)( usb.HubNumber << 16 | usb.PortNumber ) : null;
    }


    static Int128? VidPid( UsbStateRecord usb )
    {
        // Places the vendor id in the high 16 bits and the product id in the low 16. For example,
        // 0x1234 and 0x5678 give 0x12345678.
        return usb != null ? (long)( usb.VendorId << 16 | usb.ProductId ) : null;
    }


    static Int128? ToFlag( bool? value ) => value.HasValue ? (Int128?)( value.Value ? 1 : 0 ) : null;


    // A counter that normally only grows. The resolution scales the count to its
    // unit: NVMe counts 512,000-byte units, which are shown as bytes.
    static ComparisonRow Counter( ComparisonField field, Int128? a, Int128? b, ComparisonUnit unit, ChangeTone growth, long resolution = 1 )
    {
        // When only one side is present, it is still scaled by the resolution. A null side times
        // the resolution stays null.
        if( a is null || b is null )
        {
            return NotAvailable( field, unit, a * resolution, b * resolution ) with { Resolution = resolution };
        }

        var row = new ComparisonRow
        {
            Field      = field,
            Unit       = unit,
            A          = a * resolution,
            B          = b * resolution,
            Resolution = resolution,
            Change = ComparisonChange.Unchanged,
            Tone   = ChangeTone.None,
        };

        // This branch covers both growth and no change. For example, a=100 and b=130 with
        // resolution 1 give Delta 30, Changed, and the growth tone. Equal values give Delta 0 and
        // Unchanged.
        if( !(b < a) )
        {
            var delta = ( b.Value - a.Value ) * resolution;
            return delta != 0
                ? row with { Delta = delta, Change = ComparisonChange.Changed, Tone = growth }
                : row with { Delta = 0 };
        }

        // The counter went backwards. Falling to less than half of the earlier
        // value is taken as a reset; anything else is a rollback.
        return b * 2 < a
            ? row with { Change = ComparisonChange.CounterReset, Tone = ChangeTone.Neutral }
            : row with { Delta = ( b.Value - a.Value ) * resolution, Change = ComparisonChange.RolledBack, Tone = ChangeTone.Neutral };
    }


    static ComparisonRow LifetimeCounter( ComparisonField field, UInt128? a, UInt128? b, ComparisonUnit unit, ChangeTone growth, long resolution = 1 )
    {
        // Unsigned lifetime counters are converted to Int128 and clamped at Int128.MaxValue before
        // being compared.
        return Counter( field, ToInt128( a ), ToInt128( b ), unit, growth, resolution );
    }


    static ComparisonRow Percent( ComparisonField field, int? a, int? b, ChangeTone increase, ChangeTone decrease )
    {
        // A percentage reading is compared as a gauge, because it can move either up or down.
        return Gauge( field, ComparisonUnit.Percent, a, b, increase, decrease );
    }


    // A reading that can move either way; the caller gives the tone for a rise
    // and for a fall.
    static ComparisonRow Gauge( ComparisonField field, ComparisonUnit unit, Int128? a, Int128? b, ChangeTone increase, ChangeTone decrease )
    {
        // The sign of the delta picks the tone. For example, a spare of 100 then 97 gives Delta -3
        // and the decrease tone.
        if( a is null || b is null )
        {
            return NotAvailable( field, unit, a, b );
        }

        var delta = b.Value - a.Value;
        return new ComparisonRow
        {
            Field  = field,
            Unit   = unit,
            A      = a,
            B      = b,
            Delta  = delta,
            Change = delta == 0 ? ComparisonChange.Unchanged : ComparisonChange.Changed,
            Tone   = delta > 0 ? increase : delta < 0 ? decrease : ChangeTone.None,
        };
    }


    /// <summary>
    /// A temperature change in either direction is Neutral. No delta is stored, only the two
    /// readings.
    /// </summary>
    static ComparisonRow Temperature( ComparisonField field, Int128? a, Int128? b )
    {
        if( a is null || b is null )
        {
            return NotAvailable( field, ComparisonUnit.Celsius, a, b );
        }

        return new ComparisonRow
        {
            Field  = field,
            Unit   = ComparisonUnit.Celsius,
            A      = a,
            B      = b,
            Change = a == b ? ComparisonChange.Unchanged : ComparisonChange.Changed,
            Tone   = a == b ? ChangeTone.None : ChangeTone.Neutral,
        };
    }


    static ComparisonRow NotAvailable( ComparisonField field, ComparisonUnit unit, Int128? a, Int128? b )
    {
        // A row that neither snapshot reported is not a row at all, while an
        // absence on one side is worth saying.
        return a is not null || b is not null
            ? new ComparisonRow { Field = field, Unit = unit, A = a, B = b, Change = ComparisonChange.NotAvailable, Tone = ChangeTone.None }
            : null;
    }


    /// <summary>
    /// A value above Int128.MaxValue is clamped to Int128.MaxValue, so a huge counter compares as
    /// that maximum instead of overflowing.
    /// </summary>
    static Int128? ToInt128( UInt128? value ) => value is { } unsigned ? unsigned > (UInt128)Int128.MaxValue ? Int128.MaxValue : (Int128)unsigned : null;


    /// <summary>
    /// Only fields that both sides report, and that differ, are listed. The size is compared as
    /// text, and a field that one side lacks produces no entry.
    /// </summary>
    static IReadOnlyList<IdentityChange> CompareIdentity( DriveSnapshotIdentity a, DriveSnapshotIdentity b )
    {
        // A snapshot without an identity has nothing to compare.
        if( a is null || b is null )
        {
            return [];
        }

        var changes = new List<IdentityChange>();
        AddIfChanged( changes, IdentityField.Firmware, a.Firmware, b.Firmware );
        AddIfChanged( changes, IdentityField.Size, a.SizeInBytes.ToString(), b.SizeInBytes.ToString() );
        AddIfChanged( changes, IdentityField.Nguid, a.Nguid, b.Nguid );
        AddIfChanged( changes, IdentityField.Eui64, a.Eui64, b.Eui64 );
        AddIfChanged( changes, IdentityField.Wwn, a.Wwn, b.Wwn );
        AddIfChanged( changes, IdentityField.UsbBridge, a.UsbBridgeName, b.UsbBridgeName );
        return changes;
    }


    static void AddIfChanged( List<IdentityChange> changes, IdentityField field, string a, string b )
    {
        // An empty or null value on either side is skipped, so a field that appears or disappears
        // is never reported as a change.
        if( !string.IsNullOrEmpty( a ) && !string.IsNullOrEmpty( b ) && a != b )
        {
            changes.Add( new IdentityChange( field, a, b ) );
        }
    }
}
