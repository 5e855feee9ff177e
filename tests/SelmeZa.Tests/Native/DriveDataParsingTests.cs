/*
 * Builds raw drive answers byte by byte and checks what the parsers read from them: ATA IDENTIFY
 * text, capacity and security, the SMART value and threshold tables, the NVMe identify and health
 * log with its display rows, SCSI fixed and descriptor sense with SAT ATA registers, and the NVMe
 * sanitize status log. Small helpers write little-endian words and ATA byte-swapped strings, and
 * ReadIdentify lays a sector over ATA_IDENTIFY_DEVICE.
 */
using System.Buffers.Binary;
using System.Runtime.InteropServices;
using System.Text;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Native.ATA;
using SelmeZa.Infrastructure.Native.ATA.Sanitize;
using SelmeZa.Infrastructure.Native.ATA.SMART;
using SelmeZa.Infrastructure.Native.ATA.SMART.SmartCraft;
using SelmeZa.Infrastructure.Native.ATA.Security;
using SelmeZa.Infrastructure.Native.NVMe;
using SelmeZa.Infrastructure.Native.NVMe.Sanitize;
using SelmeZa.Infrastructure.Native.SCSI;
using SelmeZa.Infrastructure.Services.Devices.Details;
using Xunit;

namespace SelmeZa.Tests.Native;

/// <summary>
/// The rules by which drive answers are read: IDENTIFY DEVICE, the SMART table, the NVMe identify
/// and health log, SCSI sense and the sanitize status log, on buffers laid out as the standards say.
/// </summary>
public class DriveDataParsingTests
{
    /// <summary>
    /// Word indexes count 16-bit units, so word 83 lands at byte 166; values are written low byte
    /// first.
    /// </summary>
    private static void PutWord(byte[] sector, int word, ushort value) => BinaryPrimitives.WriteUInt16LittleEndian(sector.AsSpan(word * 2), value);

    // ATA strings: two characters per word, the first in the high byte
    private static void PutAtaString(byte[] sector, int word, int words, string text)
    {
        // Padding to words × 2 bytes fills unused space with blanks, so an odd-length text still
        // completes its last word.
        var padded = Encoding.ASCII.GetBytes(text.PadRight(words * 2));
        for (int i = 0; i < words * 2; i += 2)
        {
            // Each pair is swapped: for "WD" at word 10, byte 20 gets 'D' and byte 21 gets 'W', so
            // the little-endian word holds 'W' in its high byte.
            sector[word * 2 + i] = padded[i + 1];
            sector[word * 2 + i + 1] = padded[i];
        }
    }

    // As WinATA reads it: the sector laid over the structure, then the strings put in order
    private static ATA_IDENTIFY_DEVICE ReadIdentify(byte[] sector)
    {
        // Pinning keeps the array from moving while PtrToStructure copies from its address; the
        // finally frees the handle even if marshalling throws.
        var handle = GCHandle.Alloc(sector, GCHandleType.Pinned);
        try
        {
            var identify = Marshal.PtrToStructure<ATA_IDENTIFY_DEVICE>(handle.AddrOfPinnedObject());
            identify.ChangeStringsByteOrder();
            return identify;
        }
        finally
        {
            handle.Free();
        }
    }

    [Fact]
    public void IdentifyDevice_GivesModelSerialCapacityAndSecurity()
    {
        var sector = new byte[512];
        PutAtaString(sector, 10, 10, "WD-WCC4E1234567");
        PutAtaString(sector, 23, 4, "82.00A82");
        PutAtaString(sector, 27, 20, "WDC WD10EZEX-08WN4A0");
        // Bit 10 marks 48-bit addressing, so TotalBytes is expected to use the 48-bit count at
        // words 100 to 103 (1,953,525,168 × 512 bytes), not 0x0FFFFFFF at words 60 and 61.
        PutWord(sector, 83, 1 << 14 | 1 << 10);                // LBA48
        BinaryPrimitives.WriteUInt32LittleEndian(sector.AsSpan(60 * 2), 0x0FFFFFFF);
        BinaryPrimitives.WriteUInt64LittleEndian(sector.AsSpan(100 * 2), 1_953_525_168);
        PutWord(sector, 89, 0x8000 | 60);                      // 120 minutes, extended format
        PutWord(sector, 128, 0b0010_1111);                     // supported, enabled, locked, frozen, enhanced
        // A rotation rate of 7200, not 1, marks a spinning disk, as IsSolidState is expected to
        // report.
        PutWord(sector, 217, 7200);

        Assert.Equal(512, Marshal.SizeOf<ATA_IDENTIFY_DEVICE>());
        var identify = ReadIdentify(sector);

        Assert.Equal("WDC WD10EZEX-08WN4A0", identify.CleanModel());
        // The dash in the stored serial is expected to be dropped.
        Assert.Equal("WDWCC4E1234567", identify.CleanSerial());
        Assert.Equal("82.00A82", identify.CleanFirmware());
        Assert.Equal(1_953_525_168L * 512, identify.TotalBytes());
        Assert.False(identify.IsSolidState());

        var security = AtaSecurityState.FromIdentify(in identify);
        // The time 120 comes from word 89: extended format with 60 units of two minutes.
        Assert.Equal(new AtaSecurityState(true, true, true, true, false, true, 120, 0), security);
        Assert.Equal(DriveFamily.Undefined, DriveFamily.Detect(in identify));
    }

    [Fact]
    public void SmartTable_JoinsThresholdsAndReadsPowerOnHours()
    {
        var data = new byte[512];
        var thresholds = new byte[512];
        // id, flags(2), normalized, worst, raw(6), reserved
        byte[][] rows = [[5, 0x33, 0, 90, 80, 0x10, 0, 0, 0, 0, 0, 0], [9, 0x32, 0, 95, 95, 0x39, 0x30, 0, 0, 0, 0, 0]];
        for (int i = 0; i < rows.Length; i++)
        {
            rows[i].CopyTo(data, 2 + i * 12);
            // The threshold table uses the same rows, so each id sits at the same offset with its
            // threshold in the next byte.
            thresholds[2 + i * 12] = rows[i][0];
        }
        // Only attribute 5 gets a threshold; attribute 9 keeps 0, so each reading must be joined
        // to the threshold of its own id.
        thresholds[3] = 100;                                   // threshold of 5

        var readings = SmartTableParser.Parse(data, thresholds);
        Assert.Equal(2, readings.Count);
        Assert.Equal(new SmartAttributeReading(5, 90, 80, 0x10, 100), readings[5]);
        Assert.Equal(0, readings[9].Threshold);

        var identify = ReadIdentify(new byte[512]);
        var facade = new SmartIdentifierFacade(new SmartAttributeNameMap(DriveFamily.Undefined));
        // With a blank identify sector, the expected power-on hours are attribute 9's raw value.
        Assert.Equal(0x3039, facade.GetPowerOnHours(in identify, readings));
        Assert.Equal("Reallocated sectors count", facade.GetNameByIndex(5, "", ""));
    }

    [Fact]
    public void NvmeIdentifyAndHealthLog_AreRead()
    {
        var identify = new byte[4096];
        // Serial starts at byte 4 and model at byte 24, both blank-padded; the parser is expected
        // to trim the padding.
        Encoding.ASCII.GetBytes("S4EWNX0R123456      ").CopyTo(identify, 4);
        Encoding.ASCII.GetBytes("Samsung SSD 980 PRO 1TB".PadRight(40)).CopyTo(identify, 24);
        BinaryPrimitives.WriteUInt32LittleEndian(identify.AsSpan(0x148), 0b111);   // crypto, block, overwrite
        var controller = NvmeIdentifyControllerParser.Parse(identify);
        Assert.Equal("Samsung SSD 980 PRO 1TB", controller.Model);
        Assert.Equal("S4EWNX0R123456", controller.Serial);

        var log = new byte[512];
        // Byte 0 holds warning bits, bytes 1 and 2 the composite temperature in kelvin, 3 the
        // available spare, 4 its threshold and 5 the percentage used.
        log[0] = 0b0000_0101;                                  // spare below threshold, reliability degraded
        BinaryPrimitives.WriteUInt16LittleEndian(log.AsSpan(1), 318);
        log[3] = 5;
        log[4] = 10;
        log[5] = 7;
        // Data units count thousands of 512-byte sectors: 2,000,000 × 512,000 = 1,024,000,000,000
        // bytes.
        BinaryPrimitives.WriteUInt64LittleEndian(log.AsSpan(48), 2_000_000);        // data units written
        BinaryPrimitives.WriteUInt64LittleEndian(log.AsSpan(128), 1234);            // power on hours
        BinaryPrimitives.WriteUInt64LittleEndian(log.AsSpan(160), 3);               // media errors
        BinaryPrimitives.WriteUInt16LittleEndian(log.AsSpan(202), 320);             // sensor 2

        // A 100-byte buffer, too short for the fields used here, gives null.
        Assert.Null(NvmeSmartLogParser.TryParse(new byte[100]));
        var health = NvmeSmartLogParser.TryParse(log);
        Assert.NotNull(health);
        Assert.Equal(NvmeCriticalWarnings.SpareBelowThreshold | NvmeCriticalWarnings.ReliabilityDegraded, health.CriticalWarning);
        Assert.Equal(318, health.CompositeTemperature);
        Assert.Equal((UInt128)1234, health.PowerOnHours);
        Assert.Equal((UInt128)1_024_000_000_000, health.HostWrittenInBytes);

        var rows = NvmeSmartAttributeCatalog.Build(health);
        // Kelvin minus 273 gives the shown values: 318 is 45 °C and sensor 2's 320 is 47 °C.
        Assert.Equal("45 °C", rows.Single(it => it.Name == "Composite Temperature").FormattedValue);
        // Spare 5 is below its threshold 10 and there are 3 media errors, so both rows are
        // flagged; sensor 1 stays zero and gets no row.
        Assert.True(rows.Single(it => it.Name == "Available Spare").IsWarning);
        Assert.True(rows.Single(it => it.Name == "Media and Data Integrity Errors").IsWarning);
        Assert.Equal("47 °C", rows.Single(it => it.Name == "Temperature Sensor 2").FormattedValue);
        Assert.DoesNotContain(rows, it => it.Name == "Temperature Sensor 1");
    }

    [Fact]
    public void ScsiSense_TellsSanitizeRefusalsAndAtaRegisters()
    {
        static byte[] Fixed(byte key, byte asc, byte ascq)
        {
            var sense = new byte[18];
            // 0x70 is fixed format: sense key in byte 2, ASC in byte 12, ASCQ in byte 13.
            sense[0] = 0x70;
            sense[2] = key;
            sense[12] = asc;
            sense[13] = ascq;
            return sense;
        }

        Assert.Equal(new ScsiSense(2, 0x04, 0x1B), ScsiSenseParser.Parse(Fixed(2, 0x04, 0x1B)));
        // ASC/ASCQ 04/1B (sanitize in progress) is expected as AlreadyRunning, 31/03 as
        // InFailureMode, and 5/20/00 as Failed.
        Assert.Equal(SanitizeResult.AlreadyRunning, ScsiSenseParser.ToStartResult(ScsiSenseParser.Parse(Fixed(2, 0x04, 0x1B))));
        Assert.Equal(SanitizeResult.InFailureMode, ScsiSenseParser.ToStartResult(ScsiSenseParser.Parse(Fixed(3, 0x31, 0x03))));
        Assert.Equal(SanitizeResult.Failed, ScsiSenseParser.ToStartResult(ScsiSenseParser.Parse(Fixed(5, 0x20, 0x00))));
        // A two-byte buffer is too short to hold key and codes, so the default sense is expected.
        Assert.Equal(default, ScsiSenseParser.Parse([0x70, 0]));

        // Descriptor sense with the ATA Status Return descriptor of SAT
        var descriptor = new byte[22];
        // 0x72 is descriptor format: key, ASC and ASCQ are in bytes 1 to 3 and descriptors begin
        // at byte 8; 00/1D says ATA pass-through information is available.
        descriptor[0] = 0x72;
        descriptor[1] = 0x01;
        descriptor[2] = 0x00;
        descriptor[3] = 0x1D;
        // Error 0x04 has the abort bit set and status 0x51 the error bit, hence Failed and
        // Aborted; LBA bytes 0x78, 0x56, 0x34 go from low to high.
        byte[] ata = [0x09, 0x0C, 0x01, 0x04, 0x00, 0x02, 0x00, 0x78, 0x00, 0x56, 0x00, 0x34, 0xE0, 0x51];
        ata.CopyTo(descriptor, 8);
        Assert.Equal(new ScsiSense(1, 0x00, 0x1D), ScsiSenseParser.Parse(descriptor));
        Assert.True(AtaReturnRegisters.TryParse(descriptor, out var registers));
        Assert.True(registers.Failed && registers.Aborted);
        Assert.Equal(SanitizeResult.Failed, AtaSanitizeStatusParser.StartResultOf(in registers));
        Assert.Equal(0x345678UL, registers.ToLba48());

        // Fixed sense of SAT: 18 bytes, LBA 7:0 in byte 9 and 23:16 in byte 11
        var fixedSense = Fixed(0, 0x00, 0x1D);
        // Status 0x50 has no error bit; byte 10 carries LBA 15:8, so bytes 9 to 11 read back as
        // 0x345678.
        fixedSense[4] = 0x50;
        fixedSense[9] = 0x78;
        fixedSense[10] = 0x56;
        fixedSense[11] = 0x34;
        Assert.True(AtaReturnRegisters.TryParse(fixedSense, out registers));
        Assert.Equal(0x345678UL, registers.ToLba28());
    }

    [Fact]
    public void SanitizeStatusLog_GivesStateProgressAndLastAction()
    {
        static byte[] Log(ushort progress, ushort status, uint cdw10)
        {
            var log = new byte[512];
            // Bytes 0 and 1 hold progress out of 65536, bytes 2 and 3 the status with the state in
            // its low bits, bytes 4 to 7 the last sanitize command's dword 10.
            BinaryPrimitives.WriteUInt16LittleEndian(log, progress);
            BinaryPrimitives.WriteUInt16LittleEndian(log.AsSpan(2), status);
            BinaryPrimitives.WriteUInt32LittleEndian(log.AsSpan(4), cdw10);
            return log;
        }

        var running = NvmeSanitizeStatusLogParser.Parse(Log(0x8000, 2, NvmeSanitizeCommand.BuildCdw10(SanitizeAction.BlockErase)));
        Assert.Equal(SanitizeState.InProgress, running.State);
        // Progress 0x8000 is half of 65536, hence 50.
        Assert.Equal(50, running.PercentComplete);
        Assert.Equal(SanitizeAction.BlockErase, running.LastOperation?.Action);

        // States 1, 3 and 0 are expected as success, failure and never sanitized; bit 8 beside
        // state 1 leaves Success unchanged.
        Assert.Equal(SanitizeState.Success, NvmeSanitizeStatusLogParser.Parse(Log(0xFFFF, 1 | 1 << 8, 4)).State);
        Assert.Equal(SanitizeState.Failed, NvmeSanitizeStatusLogParser.Parse(Log(0, 3, 3)).State);
        Assert.Equal(SanitizeState.NeverSanitized, NvmeSanitizeStatusLogParser.Parse(Log(0, 0, 0)).State);
        Assert.Equal(SanitizeStatus.Unknown, NvmeSanitizeStatusLogParser.Parse(null));

        // The commands that start and follow it
        Assert.Equal(0x007F0081u, NvmeLogPageCommand.BuildCdw10(0x81, 512));
        Assert.Equal(0x1Bu, NvmeSanitizeCommand.BuildCdw10(SanitizeAction.Overwrite));
        Assert.Equal(0xAABBCCDDu, NvmeOverwritePattern.FromHex("0xAABBCCDD"));
    }
}
