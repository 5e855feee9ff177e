using System.Buffers.Binary;

using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Infrastructure.Native.ATA.SMART;

public static class AtaLogParser
{

    private const int SECTOR_SIZE = 512;

    // SMART SELF-TEST LOG (log 06h): revision header, 21 descriptors and
    // the index of the most recent test.
    private const int SELF_TEST_REVISION = 0x0001;
    private const int SELF_TEST_DESCRIPTOR_OFFSET = 2;
    private const int SELF_TEST_DESCRIPTOR_SIZE = 24;
    private const int SELF_TEST_DESCRIPTOR_COUNT = 21;
    private const int SELF_TEST_INDEX_OFFSET = 508;
    private const uint NO_FAILING_LBA = 0x0FFFFFFF;

    // ATA ERROR LOG: revision, index of the most recent record, total
    // error count and the five most recent records.
    private const int ERROR_LOG_VERSION = 0x01;
    private const int ERROR_LOG_COUNT_OFFSET = 452;
    private const int ERROR_LOG_INDEX_OFFSET = 1;
    private const int ERROR_LOG_ENTRY_OFFSET = 2;
    private const int ERROR_LOG_ENTRY_SIZE = 90;
    private const int ERROR_LOG_ENTRY_COUNT = 5;
    private const int ERROR_LOG_TIMESTAMP_OFFSET = 88;

    // SCT STATUS (log E0h): power cycle and lifetime temperature extremes
    // plus the maximum operating temperature limit set by the drive.
    private const int SCT_POWER_CYCLE_MIN_OFFSET = 201;
    private const int SCT_POWER_CYCLE_MAX_OFFSET = 202;
    private const int SCT_LIFETIME_MIN_OFFSET = 203;
    private const int SCT_LIFETIME_MAX_OFFSET = 204;
    private const int SCT_MAX_OPERATING_LIMIT_OFFSET = 205;
    private const int SCT_OVER_LIMIT_OFFSET = 206;
    private const int SCT_TABLE_VERSION = 0x0002;
    private const int SCT_TABLE_MAX_OPERATING_LIMIT_OFFSET = 6;

    // SCT COMMAND (log E0h): the action codes select the command
    // (recovery control, data table) and the function codes select what
    // it does (read a table, return the current value).
    private const ushort SCT_ACTION_ERROR_RECOVERY_CONTROL = 3;
    private const ushort SCT_ACTION_DATA_TABLE = 5;
    private const ushort SCT_FUNCTION_RETURN_CURRENT = 2;
    private const ushort SCT_FUNCTION_READ_TABLE = 1;
    private const ushort SCT_TABLE_TEMPERATURE_HISTORY = 0x0002;

    // SCT ERROR RECOVERY CONTROL timers: selection codes for the read
    // and write timers the command targets.
    public const ushort SCT_ERC_READ_TIMER = 0x0001;
    public const ushort SCT_ERC_WRITE_TIMER = 0x0002;

    // The temperature fields are the signed reading in degrees Celsius
    // with 0x80 (-128 as a signed byte) flagging an invalid value.
    private const sbyte SCT_TEMPERATURE_INVALID = -128;

    public static IReadOnlyList<AtaSelfTestResult>? ParseSelfTestLog(byte[] sector)
    {
        // A shorter buffer would make the fixed offsets up to 511 read out of range, so anything
        // under 512 bytes is rejected.
        if (!IsSector(sector) || BinaryPrimitives.ReadUInt16LittleEndian(sector) != SELF_TEST_REVISION)
        {
            return null;
        }

        var index = sector[SELF_TEST_INDEX_OFFSET];
        // Anything above 21 is garbage; 0 means no test was ever executed.
        if (index > SELF_TEST_DESCRIPTOR_COUNT)
        {
            return null;
        }

        var results = new List<AtaSelfTestResult>();
        for (var i = 0; index != 0 && i < SELF_TEST_DESCRIPTOR_COUNT; i++)
        {
            // Newest first: the index points at the most recent descriptor.
            var descriptorIndex = (index - 1 - i + SELF_TEST_DESCRIPTOR_COUNT) % SELF_TEST_DESCRIPTOR_COUNT;
            var descriptor = sector.AsSpan(
                SELF_TEST_DESCRIPTOR_OFFSET + descriptorIndex * SELF_TEST_DESCRIPTOR_SIZE,
                SELF_TEST_DESCRIPTOR_SIZE);

            // Type 0 means the descriptor was never filled: stop here.
            if (descriptor[0] == 0)
            {
                break;
            }

            results.Add(ParseSelfTestDescriptor(descriptor));
        }

        return results;
    }

    private static AtaSelfTestResult ParseSelfTestDescriptor(ReadOnlySpan<byte> descriptor)
    {
        // The high nibble is the execution status; the low nibble is the remaining work in tenths,
        // so 3 gives 30 percent.
        var status = descriptor[1] >> 4;
        var outcome = ToOutcome(status);
        // Only the low 28 bits of the failing address are kept, so 0xFFFFFFFF reads as 0x0FFFFFFF
        // and is dropped as no address.
        var failingLba = BinaryPrimitives.ReadUInt32LittleEndian(descriptor[5..]) & NO_FAILING_LBA;

        return new AtaSelfTestResult
        {
            Type = ToType(descriptor[0]),
            Outcome = outcome,
            StatusCode = status,
            RemainingPercent = (descriptor[1] & 0x0F) * 10,
            PowerOnHours = BinaryPrimitives.ReadUInt16LittleEndian(descriptor[2..]),
            // Only meaningful when the status says an error was found:
            // 0x0000 and 0x0FFFFFFF both mean no error address available.
            FailingLba = outcome is AtaSelfTestOutcome.Failed && failingLba is not (0 or NO_FAILING_LBA)
                ? failingLba
                : null,
        };
    }

    public static AtaErrorLogSummary? ParseErrorLog(byte[] sector)
    {
        // The revision byte sits at offset 0, just before the index byte.
        if (!IsSector(sector) || sector[ERROR_LOG_INDEX_OFFSET - 1] != ERROR_LOG_VERSION)
        {
            return null;
        }

        var totalErrorCount = BinaryPrimitives.ReadUInt16LittleEndian(sector.AsSpan(ERROR_LOG_COUNT_OFFSET));
        var index = sector[ERROR_LOG_INDEX_OFFSET];
        // Index 0 means empty log, and a zero count means no error was logged.
        int? lastErrorMilliseconds = index is >= 1 and <= ERROR_LOG_ENTRY_COUNT && totalErrorCount > 0
            ? BinaryPrimitives.ReadUInt16LittleEndian(
                sector.AsSpan(ERROR_LOG_ENTRY_OFFSET + (index - 1) * ERROR_LOG_ENTRY_SIZE + ERROR_LOG_TIMESTAMP_OFFSET))
            : null;

        return new AtaErrorLogSummary(totalErrorCount, lastErrorMilliseconds);
    }

    public static AtaSctTemperatures? ParseSctStatus(byte[] sector)
    {
        // Only status formats 2 and 3 are accepted.
        if (!IsSector(sector) || BinaryPrimitives.ReadUInt16LittleEndian(sector) is not (2 or 3))
        {
            return null;
        }

        var temperatures = new AtaSctTemperatures
        {
            PowerCycleMin = ToTemperature(sector[SCT_POWER_CYCLE_MIN_OFFSET]),
            PowerCycleMax = ToTemperature(sector[SCT_POWER_CYCLE_MAX_OFFSET]),
            LifetimeMin = ToTemperature(sector[SCT_LIFETIME_MIN_OFFSET]),
            LifetimeMax = ToTemperature(sector[SCT_LIFETIME_MAX_OFFSET]),
            MaxOperatingLimit = ToLimit(sector[SCT_MAX_OPERATING_LIMIT_OFFSET]),
            OverLimitCount = BinaryPrimitives.ReadUInt32LittleEndian(sector.AsSpan(SCT_OVER_LIMIT_OFFSET)),
        };

        // All-invalid lifetime values mean the drive does not report
        // temperature data over SCT at all.
        return temperatures.LifetimeMin is null && temperatures.LifetimeMax is null
            ? null
            : temperatures;
    }

    // Reads the maximum operating limit from an SCT temperature history
    // table.
    public static int? ParseSctMaxOperatingLimit(byte[] sector)
    {
        if (!IsSector(sector) || BinaryPrimitives.ReadUInt16LittleEndian(sector) != SCT_TABLE_VERSION)
        {
            return null;
        }
        return ToLimit(sector[SCT_TABLE_MAX_OPERATING_LIMIT_OFFSET]);
    }

    // Packs an SCT command into a 512-byte sector, ready to be written
    // to log E0h.
    public static byte[] CreateSctTemperatureHistoryCommand()
        => CreateSctCommand(SCT_ACTION_DATA_TABLE, SCT_FUNCTION_READ_TABLE, SCT_TABLE_TEMPERATURE_HISTORY);

    public static byte[] CreateSctErcQuery(ushort timer)
        => CreateSctCommand(SCT_ACTION_ERROR_RECOVERY_CONTROL, SCT_FUNCTION_RETURN_CURRENT, timer);

    /// <summary>
    /// Always returns a new 512-byte sector.
    /// </summary>
    private static byte[] CreateSctCommand(ushort action, ushort function, ushort parameter)
    {
        var sector = new byte[SECTOR_SIZE];
        // The action, function and parameter words sit at offsets 0, 2 and 4; every other byte
        // stays zero.
        BinaryPrimitives.WriteUInt16LittleEndian(sector, action);
        BinaryPrimitives.WriteUInt16LittleEndian(sector.AsSpan(2), function);
        BinaryPrimitives.WriteUInt16LittleEndian(sector.AsSpan(4), parameter);
        return sector;
    }

    // Only a valid, positive temperature counts as a limit.
    private static int? ToLimit(byte value)
    {
        // Zero and negative values are treated as no limit, as is the invalid marker.
        return ToTemperature(value) is > 0 and var limit ? limit : null;
    }

    private static bool IsSector(byte[] sector) => sector is not null && sector.Length >= SECTOR_SIZE;

    private static int? ToTemperature(byte value)
    {
        // The byte is reinterpreted as signed, so 0xF6 gives -10 degrees.
        var celsius = (sbyte)value;
        return celsius == SCT_TEMPERATURE_INVALID ? null : celsius;
    }

    /// <summary>
    /// Bit 7 is masked off, so 0x81 decodes like 0x01.
    /// </summary>
    private static AtaSelfTestType ToType(byte number) => (number & 0x7F) switch
    {
        0x01 => AtaSelfTestType.Short,
        0x02 => AtaSelfTestType.Extended,
        0x03 => AtaSelfTestType.Conveyance,
        0x04 => AtaSelfTestType.Selective,
        _ => AtaSelfTestType.Other,
    };

    /// <summary>
    /// Status codes 3 to 8 all map to an error outcome; codes 9 to 14 are unknown.
    /// </summary>
    private static AtaSelfTestOutcome ToOutcome(int status) => status switch
    {
        0x0 => AtaSelfTestOutcome.Passed,
        0x1 => AtaSelfTestOutcome.Aborted,
        0x2 => AtaSelfTestOutcome.Interrupted,
        0x3 or 0x4 or 0x5 or 0x6 or 0x7 or 0x8 => AtaSelfTestOutcome.Failed,
        0xF => AtaSelfTestOutcome.InProgress,
        _ => AtaSelfTestOutcome.Unknown,
    };

}
