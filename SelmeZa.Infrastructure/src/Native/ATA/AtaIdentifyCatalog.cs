/*
 * Decodes a 512-byte ATA IDENTIFY DEVICE response into a flat list of IdentifyField rows: a row
 * per word or word range with its hex value and an optional meaning, each followed by rows for its
 * bit fields. Describe copies the first 512 bytes into a FieldList and reads the logical sector
 * size first, so the capacity lambdas can turn sector counts into bytes. It then calls Word,
 * Words, Ascii, Wwn and Raw in rising word order, and each call appends to the shared Items list.
 * BitField records pair a bit range with an optional function that maps the extracted value to
 * text. The static describers and lookup tables return null when they have nothing to add, which
 * leaves that row without a note.
 */
using System.Globalization;
using System.Text;
using SelmeZa.Common;
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Infrastructure.Native.ATA;

/// <summary>
/// The IDENTIFY DEVICE field map from the ATA Command Set standards.
/// </summary>
public static class AtaIdentifyCatalog
{
    /// <summary>
    /// Size of one IDENTIFY DEVICE response. Only this leading part is ever
    /// decoded, regardless of how large the caller's buffer is.
    /// </summary>
    public const int DataLength = 512;
    /// <summary>
    /// Fallback logical sector size in bytes, used when words 106 and 117:118 do not report a
    /// usable size; it is separate from DataLength even though both equal 512.
    /// </summary>
    private const int SectorSize = 512;

    /// <summary>
    /// Also the name of the filler rows that AddBits inserts for bits no field declares.
    /// ReadsInBinary treats any name starting with this text as binary, so "Reserved for ..."
    /// fields print in binary too.
    /// </summary>
    internal const string Reserved = "Reserved";
    /// <summary>
    /// Matched exactly by BitField.ReadsInBinary, so fields with this name always print in binary.
    /// </summary>
    internal const string Obsolete = "Obsolete";
    /// <summary>
    /// Matched exactly by BitField.ReadsInBinary, so fields with this name always print in binary.
    /// </summary>
    internal const string Retired = "Retired";
    /// <summary>
    /// Used for the raw dump of words 129:159 and for bits 15:12 of word 206; exact matches on it
    /// print in binary.
    /// </summary>
    internal const string VendorSpecific = "Vendor specific";
    /// <summary>
    /// Name of the shared ValidWord field over bits 15:14.
    /// </summary>
    internal const string ValidWordName = "Word is valid when 01b";

    /// <summary>
    /// Decodes raw IDENTIFY DEVICE data into its numbered fields.
    /// </summary>
    public static IReadOnlyList<IdentifyField> Describe(ReadOnlySpan<byte> data)
    {
        // Shorter buffers are rejected before any read, so FieldList can index any byte of words 0
        // to 255 without further checks.
        if (data.Length < DataLength)
        {
            // Only the length is checked; the content is never validated here, and the checksum in
            // word 255 is only reported on.
            throw new ArgumentException($"IDENTIFY DEVICE data must be at least {DataLength} bytes", nameof(data));
        }

        // Only the first response block counts; a larger buffer never widens the
        // words, so address the fields by word number, never by raw offset.
        var fields = new FieldList(data[..DataLength].ToArray());
        // Read once, before any row is added, and captured by the Capacity lambdas for words
        // 60:61, 100:103 and 230:233. For example, with word 106 = 0x5000 and words 117:118 =
        // 2048, sector sizes come out as 4096 bytes.
        var sectorSize = fields.LogicalSectorSize;

        // 0
        fields.Word(0, "General configuration", Bit(15, "ATA device", v => v == 0 ? "ATA device" : "Not an ATA device"),
            Bits(14, 8, Retired),
            Bits(7, 6, Obsolete),
            Bits(5, 3, Retired),
            Bit(2, "Response incomplete", v => v == 1 ? "Incomplete" : "Complete"),
            Bit(1, Retired));

        // 2
        fields.Word(2, "Specific configuration", DescribeSpecificConfiguration);

        // The ATA strings store two characters per word with the first character in the high byte;
        // Ascii swaps each pair back into reading order.
        fields.Ascii(10, 19, "Serial number");
        // Words 23 to 26 give 8 characters after the byte swap; surrounding spaces are trimmed.
        fields.Ascii(23, 26, "Firmware revision");
        // Words 27 to 46 give up to 40 characters.
        fields.Ascii(27, 46, "Model number");

        // 47
        fields.Word(47, "READ/WRITE MULTIPLE support",
            Bits(15, 8, "Shall be 80h"),
            Bits(7, 0, "Maximum logical sectors per DRQ data block", Count));

        // 48
        fields.Word(48, "Trusted Computing feature set options", ValidWord, Supported(0, "Trusted Computing feature set"));

        // 49
        fields.Word(49, "Capabilities",
            Bits(15, 14, "Reserved for IDENTIFY PACKET DEVICE"),
            Bit(13, "Standby timer values as specified by the standard"),
            Bit(12, "Reserved for IDENTIFY PACKET DEVICE"),
            Supported(11, "IORDY"),
            Bit(10, "IORDY may be disabled"),
            Supported(9, "LBA"),
            Supported(8, "DMA"));
        // ValidWord adds bits 15:14 with the 01b test. Bits 13:2, which no field declares here,
        // come out as one Reserved filler row.
        fields.Word(50, "Capabilities", ValidWord, Bit(1, Obsolete), Bit(0, "Standby timer minimum is device specific"));

        // 53
        fields.Word(53, "Field validity",
            Bits(15, 8, "Free-fall Control sensitivity", Count),
            Bit(2, "Word 88 is valid"),
            Bit(1, "Words 64:70 are valid"),
            Bit(0, Obsolete));

        // 59 - 61
        fields.Word(59, "Sanitize and multiple sector setting",
            Supported(15, "BLOCK ERASE EXT"),
            Supported(14, "OVERWRITE EXT"),
            Supported(13, "CRYPTO SCRAMBLE EXT"),
            Supported(12, "Sanitize feature set"),
            Bit(11, "Commands allowed during sanitize are as specified by the standard"),
            Supported(10, "SANITIZE ANTIFREEZE LOCK EXT"),
            Bit(8, "Multiple logical sector setting is valid"),
            Bits(7, 0, "Logical sectors per DRQ data block for READ/WRITE MULTIPLE", Count))
            .Words(60, 61, "User addressable logical sectors, 28-bit commands", v => Capacity(v, sectorSize))

            // 63
            .Word(63, "Multiword DMA",
                Bit(10, "Mode 2 is selected"),
                Bit(9, "Mode 1 is selected"),
                Bit(8, "Mode 0 is selected"),
                Supported(2, "Mode 2 and below"),
                Supported(1, "Mode 1 and below"),
                Supported(0, "Mode 0"))

            // 64
            .Word(64, "PIO modes", Supported(1, "PIO mode 4"), Supported(0, "PIO mode 3"))

            // 65 - 68
            .Word(65, "Minimum Multiword DMA transfer cycle time per word", Nanoseconds)
            .Word(66, "Recommended Multiword DMA transfer cycle time", Nanoseconds)
            .Word(67, "Minimum PIO transfer cycle time without flow control", Nanoseconds)
            .Word(68, "Minimum PIO transfer cycle time with IORDY flow control", Nanoseconds)

            // 69
            .Word(69, "Additional supported",
                Supported(15, "CFast Specification"),
                Supported(14, "Deterministic data in trimmed LBA ranges"),
                Supported(13, "Long Physical Sector Alignment Error Reporting Control"),
                Bit(12, Obsolete),
                Supported(11, "READ BUFFER DMA"),
                Supported(10, "WRITE BUFFER DMA"),
                Bit(9, Obsolete),
                Supported(8, "DOWNLOAD MICROCODE DMA"),
                Bit(7, "Reserved for IEEE 1667"),
                Supported(6, "Optional ATA device 28-bit commands"),
                Supported(5, "Trimmed LBA ranges return zeroed data"),
                Bit(4, "Device encrypts all user data"),
                Supported(3, "Extended number of user addressable sectors"),
                Bit(2, "All write cache is non-volatile"),
                Bits(1, 0, "Zoned capabilities", DescribeZoned))

            // 75
            .Word(75, "Queue depth", Bits(4, 0, "Maximum queue depth − 1", v => $"{v + 1} commands"))

            // 76 - 79
            .Word(76, "Serial ATA capabilities",
                Supported(15, "READ LOG DMA EXT as equivalent to READ LOG EXT"),
                Supported(14, "Device Automatic Partial to Slumber transitions"),
                Supported(13, "Host Automatic Partial to Slumber transitions"),
                Supported(12, "NCQ priority information"),
                Supported(11, "Unload while NCQ commands are outstanding"),
                Supported(10, "SATA Phy Event Counters log"),
                Supported(9, "Host initiated power management requests"),
                Supported(8, "Native Command Queuing (NCQ)"),
                Bits(7, 4, "Reserved for Serial ATA"),
                Supported(3, "SATA Gen3 signaling speed (6.0 Gb/s)"),
                Supported(2, "SATA Gen2 signaling speed (3.0 Gb/s)"),
                Supported(1, "SATA Gen1 signaling speed (1.5 Gb/s)"),
                Bit(0, "Shall be 0"))
            .Word(77, "Serial ATA additional capabilities",
                Supported(6, "SEND FPDMA QUEUED and RECEIVE FPDMA QUEUED"),
                Supported(5, "NCQ Queue Management command"),
                Supported(4, "NCQ Streaming"),
                Bits(3, 1, "Current negotiated Serial ATA signal speed", DescribeSataSpeed),
                Bit(0, "Shall be 0"))
            .Word(78, "Serial ATA features supported",
                Supported(9, "Hybrid Information"),
                Supported(8, "Device Sleep (DEVSLP)"),
                Supported(7, "NCQ Autosense"),
                Supported(6, "Software Settings Preservation"),
                Supported(5, "Hardware Feature Control"),
                Supported(4, "In-order data delivery"),
                Supported(3, "Device initiated power management (DIPM)"),
                Supported(2, "DMA Setup auto-activation"),
                Supported(1, "Non-zero buffer offsets"),
                Bit(0, "Shall be 0"))
            .Word(79, "Serial ATA features enabled",
                Enabled(9, "Hybrid Information"),
                Enabled(8, "Device Sleep (DEVSLP)"),
                Enabled(7, "Automatic Partial to Slumber transitions"),
                Enabled(6, "Software Settings Preservation"),
                Enabled(5, "Hardware Feature Control"),
                Enabled(4, "In-order data delivery"),
                Enabled(3, "Device initiated power management (DIPM)"),
                Enabled(2, "DMA Setup auto-activation"),
                Enabled(1, "Non-zero buffer offsets"),
                Bit(0, "Shall be 0"))

            // 80 - 81
            .Word(80, "Major version number", DescribeMajorVersion,
                Supported(12, "ACS-5"),
                Supported(11, "ACS-4"),
                Supported(10, "ACS-3"),
                Supported(9, "ACS-2"),
                Supported(8, "ATA8-ACS"),
                Supported(7, "ATA/ATAPI-7"),
                Supported(6, "ATA/ATAPI-6"),
                Supported(5, "ATA/ATAPI-5"),
                Bits(4, 1, Obsolete))
            .Word(81, "Minor version number", v => MinorVersions.GetValueOrDefault(v))

            // 82 - 87
            .Word(82, "Commands and feature sets supported",
                Bit(15, Obsolete),
                Supported(14, "NOP"),
                Supported(13, "READ BUFFER"),
                Supported(12, "WRITE BUFFER"),
                Bit(11, Obsolete),
                Supported(10, "Host Protected Area feature set"),
                Supported(9, "DEVICE RESET"),
                Supported(8, "SERVICE interrupt"),
                Supported(7, "Release interrupt"),
                Supported(6, "Read look-ahead"),
                Supported(5, "Volatile write cache"),
                Bit(4, "PACKET feature set, shall be 0"),
                Supported(3, "Power Management feature set"),
                Bit(2, Obsolete),
                Supported(1, "Security feature set"),
                Supported(0, "SMART feature set"))
            .Word(83, "Commands and feature sets supported",
                ValidWord,
                Supported(13, "FLUSH CACHE EXT"),
                Supported(12, "FLUSH CACHE"),
                Supported(11, "Device Configuration Overlay (DCO)"),
                Supported(10, "48-bit Address feature set"),
                Supported(9, "Automatic Acoustic Management (AAM)"),
                Supported(8, "SET MAX security extension"),
                Bit(7, Reserved),
                Bit(6, "SET FEATURES subcommand is required to spin up"),
                Supported(5, "Power-Up In Standby (PUIS) feature set"),
                Bit(4, Obsolete),
                Supported(3, "Advanced Power Management (APM) feature set"),
                Supported(2, "CFA feature set"),
                Bit(1, Obsolete),
                Supported(0, "DOWNLOAD MICROCODE"))
            .Word(84, "Commands and feature sets supported",
                ValidWord,
                Supported(13, "IDLE IMMEDIATE with UNLOAD"),
                Bits(10, 9, Obsolete),
                Supported(8, "64-bit World Wide Name"),
                Bit(7, Obsolete),
                Supported(6, "WRITE DMA FUA EXT and WRITE MULTIPLE FUA EXT"),
                Supported(5, "General Purpose Logging (GPL) feature set"),
                Supported(4, "Streaming feature set"),
                Bit(3, Obsolete),
                Supported(2, "Media serial number"),
                Supported(1, "SMART self-test"),
                Supported(0, "SMART error logging"))
            .Word(85, "Commands and feature sets enabled",
                Bit(15, Obsolete),
                Supported(14, "NOP"),
                Supported(13, "READ BUFFER"),
                Supported(12, "WRITE BUFFER"),
                Bit(11, Obsolete),
                Supported(10, "Host Protected Area feature set"),
                Supported(9, "DEVICE RESET"),
                Enabled(8, "SERVICE interrupt"),
                Enabled(7, "Release interrupt"),
                Enabled(6, "Read look-ahead"),
                Enabled(5, "Volatile write cache"),
                Bit(4, "PACKET feature set, shall be 0"),
                Supported(3, "Power Management feature set"),
                Bit(2, Obsolete),
                Enabled(1, "Security feature set"),
                Enabled(0, "SMART feature set"))
            .Word(86, "Commands and feature sets enabled",
                Bit(15, "Words 119:120 are valid"),
                Bit(14, Reserved),
                Supported(13, "FLUSH CACHE EXT"),
                Supported(12, "FLUSH CACHE"),
                Supported(11, "Device Configuration Overlay (DCO)"),
                Supported(10, "48-bit Address feature set"),
                Enabled(9, "Automatic Acoustic Management (AAM)"),
                Enabled(8, "SET MAX security extension"),
                Bit(7, Reserved),
                Bit(6, "SET FEATURES subcommand is required to spin up"),
                Enabled(5, "Power-Up In Standby (PUIS) feature set"),
                Bit(4, Obsolete),
                Enabled(3, "Advanced Power Management (APM) feature set"),
                Supported(2, "CFA feature set"),
                Bit(1, Obsolete),
                Supported(0, "DOWNLOAD MICROCODE"))
            .Word(87, "Commands and feature sets enabled",
                ValidWord,
                Supported(13, "IDLE IMMEDIATE with UNLOAD"),
                Bits(10, 9, Obsolete),
                Supported(8, "64-bit World Wide Name"),
                Bit(7, Obsolete),
                Supported(6, "WRITE DMA FUA EXT and WRITE MULTIPLE FUA EXT"),
                Supported(5, "General Purpose Logging (GPL) feature set"),
                Bits(4, 3, Obsolete),
                Bit(2, "Media serial number is valid"),
                Supported(1, "SMART self-test"),
                Supported(0, "SMART error logging"))

            // 88 - 90
            .Word(88, "Ultra DMA modes",
                Bit(14, "Mode 6 is selected"),
                Bit(13, "Mode 5 is selected"),
                Bit(12, "Mode 4 is selected"),
                Bit(11, "Mode 3 is selected"),
                Bit(10, "Mode 2 is selected"),
                Bit(9, "Mode 1 is selected"),
                Bit(8, "Mode 0 is selected"),
                Supported(6, "Mode 6 and below"),
                Supported(5, "Mode 5 and below"),
                Supported(4, "Mode 4 and below"),
                Supported(3, "Mode 3 and below"),
                Supported(2, "Mode 2 and below"),
                Supported(1, "Mode 1 and below"),
                Supported(0, "Mode 0"))
            .Word(89, "Time required for a normal SECURITY ERASE UNIT", DescribeEraseTime)
            .Word(90, "Time required for an enhanced SECURITY ERASE UNIT", DescribeEraseTime)

            // 91
            .Word(91, "Current Advanced Power Management level", Bits(7, 0, "APM level", DescribeApmLevel))

            // 92
            .Word(92, "Master Password Identifier", v => v is 0x0000 or 0xFFFF ? "Not supported" : null)

            // 93
            .Word(93, "Hardware reset results", v => v == 0x0000 ? "Not reported, as on Serial ATA" : null)

            // 100 - 103
            .Words(100, 103, "User addressable logical sectors, 48-bit commands", v => Capacity(v, sectorSize))

            // 105
            .Word(105, "Maximum 512-byte blocks per DATA SET MANAGEMENT command", Count)

            // 106
            .Word(106, "Physical sector size / logical sector size",
                ValidWord,
                Bit(13, "Multiple logical sectors per physical sector"),
                Bit(12, "Logical sector longer than 256 words"),
                Bits(3, 0, "Logical sectors per physical sector, as 2^X", v => $"{1 << (int)v} logical sectors"))

            // 108 - 111
            .Wwn(108, 111, "World Wide Name")

            // 117 - 118
            .Words(117, 118, "Logical sector size in words", v => v == 0 ? null : $"{Count(v * 2)} bytes")

            // 119
            .Word(119, "Commands and feature sets supported",
                ValidWord,
                Supported(9, "Device Statistics Notification (DSN) feature set"),
                Supported(8, "Accessible Max Address Configuration feature set"),
                Supported(7, "Extended Power Conditions (EPC) feature set"),
                Supported(6, "Sense Data Reporting feature set"),
                Supported(5, "Free-fall Control feature set"),
                Supported(4, "DOWNLOAD MICROCODE with offsets (mode 3)"),
                Supported(3, "READ LOG DMA EXT and WRITE LOG DMA EXT"),
                Supported(2, "WRITE UNCORRECTABLE EXT"),
                Supported(1, "Write-Read-Verify feature set"),
                Bit(0, Obsolete))
            .Word(120, "Commands and feature sets enabled",
                ValidWord,
                Enabled(9, "Device Statistics Notification (DSN) feature set"),
                Enabled(7, "Extended Power Conditions (EPC) feature set"),
                Enabled(6, "Sense Data Reporting feature set"),
                Enabled(5, "Free-fall Control feature set"),
                Supported(4, "DOWNLOAD MICROCODE with offsets (mode 3)"),
                Supported(3, "READ LOG DMA EXT and WRITE LOG DMA EXT"),
                Supported(2, "WRITE UNCORRECTABLE EXT"),
                Enabled(1, "Write-Read-Verify feature set"),
                Bit(0, Obsolete))

            // 128
            .Word(128, "Security status",
                Bit(8, "Master Password Capability", v => v == 1 ? "Maximum" : "High"),
                Supported(5, "Enhanced security erase"),
                Bit(4, "Security count expired"),
                Bit(3, "Security frozen"),
                Bit(2, "Security locked"),
                Enabled(1, "Security feature set"),
                Supported(0, "Security feature set"))

            // 129 - 159: Vendor specific
            .Raw(129, 159, VendorSpecific)

            // 168
            .Word(168, "Device form factor", Bits(3, 0, "Nominal form factor", v => v >= (ulong)FormFactors.Length ? null : FormFactors[v] ?? "Not reported"))

            // 169
            .Word(169, "DATA SET MANAGEMENT support", Supported(0, "TRIM"))
            .Ascii(170, 173, "Additional Product Identifier")
            .Ascii(176, 205, "Current media serial number")

            // 206
            .Word(206, "SCT Command Transport",
                Bits(15, 12, VendorSpecific),
                Supported(5, "SCT Data Tables"),
                Supported(4, "SCT Feature Control"),
                Supported(3, "SCT Error Recovery Control"),
                Supported(2, "SCT Write Same"),
                Bit(1, Obsolete),
                Supported(0, "SCT Command Transport"))

            // 209
            .Word(209, "Alignment of logical sectors within a physical sector", ValidWord, Bits(13, 0, "Offset of logical sector 0 within its physical sector", Count))

            // 210 - 211
            .Words(210, 211, "Write-Read-Verify sector mode 3 count", Count)

            // 212 - 213
            .Words(212, 213, "Write-Read-Verify sector mode 2 count", Count)

            // 217
            .Word(217, "Nominal media rotation rate", DescribeRotationRate)

            // 220
            .Word(220, "Write-Read-Verify feature set current mode", Bits(7, 0, "Current mode", Count))

            // 222 - 223
            .Word(222, "Transport major version number", DescribeTransport,
                Bits(15, 12, "Transport type", v => v switch { 0x0 => "Parallel", 0x1 => "Serial", 0xE => "PCIe", _ => null }),
                Bits(11, 0, "Transport versions"))
            .Word(223, "Transport minor version number")

            // 230 - 233
            .Words(230, 233, "Extended number of user addressable sectors", v => Capacity(v, sectorSize))

            // 234 - 235
            .Word(234, "Minimum 512-byte blocks per DOWNLOAD MICROCODE mode 3", Count)
            .Word(235, "Maximum 512-byte blocks per DOWNLOAD MICROCODE mode 3", Count)

            // 255
            .Word(255, "Integrity word", fields.DescribeIntegrity,
                Bits(15, 8, "Checksum"),
                Bits(7, 0, "Checksum validity indicator", v => v == 0xA5 ? "Checksum is present" : "No checksum"));

        // Rows come out in the order of the calls above, and each word row is followed directly by
        // its bit rows in falling bit order.
        return fields.Items;
    }

    /// <summary>
    /// Single-bit field; without a describe function the row shows only the bit's value and gets no
    /// note.
    /// </summary>
    private static BitField Bit(int bit, string name, Func<ulong, string?>? describe = null) => new(bit, bit, name, describe);

    /// <summary>
    /// Inclusive range given high bit first; High must not be below Low, or Width turns zero or
    /// negative.
    /// </summary>
    private static BitField Bits(int high, int low, string name, Func<ulong, string?>? describe = null) => new(high, low, name, describe);

    /// <summary>
    /// The extracted bit is 0 or 1, so any value other than 1 reads as "Not supported".
    /// </summary>
    private static BitField Supported(int bit, string name) => new(bit, bit, name, v => v == 1 ? "Supported" : "Not supported");

    /// <summary>
    /// Same as Supported, but worded for the "enabled" words such as 79, 85, 86, 87 and 120.
    /// </summary>
    private static BitField Enabled(int bit, string name) => new(bit, bit, name, v => v == 1 ? "Enabled" : "Disabled");

    /// <summary>
    /// Adds thousands separators in the invariant culture, so 1234567 becomes "1,234,567" whatever
    /// the machine locale.
    /// </summary>
    private static string Count(ulong value) => value.ToString("N0", CultureInfo.InvariantCulture);

    /// <summary>
    /// Lets Count be passed where a Func&lt;ushort, string?&gt; is expected, as for words 105, 234
    /// and 235; it widens the value and reuses the ulong form.
    /// </summary>
    private static string? Count(ushort value) => Count((ulong)value);

    /// <summary>
    /// A zero cycle time counts as not reported and gets no note; any other value prints as-is,
    /// e.g. 120 gives "120 ns".
    /// </summary>
    private static string? Nanoseconds(ushort value) => value == 0 ? null : $"{value} ns";

    /// <summary>
    /// Zero sectors gives no note. Otherwise the bytes are sectors × sectorSize. For example,
    /// 1,953,525,168 sectors × 512 is 1,000,204,886,016 bytes, which SizeHelper formats alongside
    /// the count.
    /// </summary>
    private static string? Capacity(ulong sectors, uint sectorSize) =>
        sectors == 0 ? null : $"{Count(sectors)} sectors · {SizeHelper.ByteSizeToString((long)(sectors * sectorSize))}";

    /// <summary>
    /// Only these four exact codes carry a meaning; any other word 2 value gets no note.
    /// </summary>
    private static string? DescribeSpecificConfiguration(ushort value) => value switch
    {
        0x37C8 => "Spin-up by SET FEATURES required; IDENTIFY DEVICE incomplete",
        0x738C => "Spin-up by SET FEATURES required; IDENTIFY DEVICE complete",
        0x8C73 => "No spin-up required; IDENTIFY DEVICE incomplete",
        0xC837 => "No spin-up required; IDENTIFY DEVICE complete",
        _ => null
    };

    /// <summary>
    /// Takes bits 1:0 of word 69; value 3 is the only remaining case and maps to Reserved.
    /// </summary>
    private static string DescribeZoned(ulong value) => value switch
    {
        0 => "Not reported",
        1 => "Host aware",
        2 => "Device managed",
        _ => Reserved
    };

    /// <summary>
    /// Takes bits 3:1 of word 77. Values 1 to 3 name a generation; 0 and 4 to 7 read as not
    /// reported.
    /// </summary>
    private static string DescribeSataSpeed(ulong value) => value switch
    {
        1 => "Gen1 (1.5 Gb/s)",
        2 => "Gen2 (3.0 Gb/s)",
        3 => "Gen3 (6.0 Gb/s)",
        _ => "Not reported"
    };

    /// <summary>
    /// Exact-match table for word 81. GetValueOrDefault returns null for any unlisted code, so
    /// those rows carry no note.
    /// </summary>
    private static readonly Dictionary<ushort, string> MinorVersions = new()
    {
        [0x001F] = "ACS-3 Revision 3b",
        [0x0028] = "ATA8-ACS version 6",
        [0x0029] = "ATA8-ACS version 4",
        [0x0031] = "ACS-2 Revision 2",
        [0x005E] = "ACS-4 Revision 5",
        [0x006D] = "ACS-3 Revision 5",
        [0x0082] = "ACS-2 published, ANSI INCITS 482-2012",
        [0x010A] = "ACS-3 published, ANSI INCITS 522-2014",
        [0x0110] = "ACS-2 Revision 3",
        [0x011B] = "ACS-3 Revision 4"
    };

    /// <summary>
    /// Index i names bit i of word 222. It is used only when the transport type nibble says Serial,
    /// so bits 0 to 10 are checked.
    /// </summary>
    private static readonly string[] SerialTransports =
    [
        "ATA8-AST",
        "SATA 1.0a",
        "SATA II: Extensions",
        "SATA 2.5",
        "SATA 2.6",
        "SATA 3.0",
        "SATA 3.1",
        "SATA 3.2",
        "SATA 3.3",
        "SATA 3.4",
        "SATA 3.5"
    ];

    /// <summary>
    /// Indexed by bits 3:0 of word 168. Index 0 is null and becomes "Not reported" through the
    /// caller's ??. Values 10 to 15 fall outside the array and give no note.
    /// </summary>
    private static readonly string?[] FormFactors =
    [
        null,
        "5.25 inch",
        "3.5 inch",
        "2.5 inch",
        "1.8 inch",
        "Less than 1.8 inch",
        "mSATA",
        "M.2",
        "MicroSSD",
        "CFast"
    ];

    /// <summary>
    /// Bits 15:14 shared by every word that carries the validity signature. IsBinary makes it print
    /// as two binary digits, and only 01b (value 1) reads as "Valid"; 00b, 10b and 11b read as "Not
    /// valid".
    /// </summary>
    private static readonly BitField ValidWord = new(15, 14, ValidWordName, it => it == 1 ? "Valid" : "Not valid", true);

    /// <summary>
    /// Maps bits 5 to 12 of word 80 to names[0] to names[7], newest first. For example, 0x01F0 has
    /// bits 4 to 8 set. Bit 4 is outside the range, so the result is "ATA8-ACS, ATA/ATAPI-7,
    /// ATA/ATAPI-6, ATA/ATAPI-5".
    /// </summary>
    private static string? DescribeMajorVersion(ushort value)
    {
        // 0x0000 and 0xFFFF both mean the device does not report a version, so no bits are
        // examined.
        if (value is 0 or 0xFFFF)
        {
            return "Not reported";
        }

        // Position n in this list belongs to bit n + 5, matching the Supported rows declared for
        // word 80.
        string[] names = ["ATA/ATAPI-5", "ATA/ATAPI-6", "ATA/ATAPI-7", "ATA8-ACS", "ACS-2", "ACS-3", "ACS-4", "ACS-5"];
        // Reverse turns the ascending bit order into newest-standard-first.
        var supported = Enumerable.Range(0, names.Length)
            .Where(it => (value & (1 << (it + 5))) != 0)
            .Select(it => names[it])
            .Reverse()
            .ToList();

        // Null when none of bits 5 to 12 is set, e.g. 0x001E, which has only obsolete bits.
        return supported.Count == 0 ? null : string.Join(", ", supported);
    }

    /// <summary>
    /// Bit 15 picks the format. When clear, only the low 8 bits count; when set, the low 15 bits
    /// count. The count is in 2-minute units, and an all-ones count means "longer than the largest
    /// value".
    /// </summary>
    private static string DescribeEraseTime(ushort value)
    {
        // Bit 15 set selects the extended 15-bit time format.
        var extended = (value & 0x8000) != 0;
        // In the normal format bits 14:8 are ignored, so 0x0A1E still reads as 30 units.
        var minutes = extended ? value & 0x7FFF : value & 0x00FF;
        // The all-ones value of the chosen width marks a time beyond the largest value that can be
        // expressed.
        var marker = extended ? 0x7FFF : 0x00FF;
        // Zero means not reported in either format.
        if (minutes == 0)
        {
            return "Not reported";
        }

        // For example, 0x001E gives "60 minutes", 0x00FF gives "More than 508 minutes", and 0xFFFF
        // (extended) gives "More than 65532 minutes".
        return minutes == marker ? $"More than {(marker - 1) * 2} minutes" : $"{minutes * 2} minutes";
    }

    /// <summary>
    /// Takes bits 7:0 of word 91. Arms are tried top to bottom, so the exact values 0x01 and 0x80
    /// win before the ranges that contain them. For example, 0x7F is intermediate with Standby,
    /// 0xC0 is intermediate without it, and 0xFE is maximum performance.
    /// </summary>
    private static string DescribeApmLevel(ulong value) => value switch
    {
        0x00 or 0xFF => "Not reported",
        0x01 => "Minimum power consumption with Standby",
        < 0x80 => "Intermediate power management with Standby",
        0x80 => "Minimum power consumption without Standby",
        < 0xFE => "Intermediate power management without Standby",
        _ => "Maximum performance"
    };

    /// <summary>
    /// 1 marks non-rotating media, and 0x0401 to 0xFFFE are literal rpm values. For example, 0x1C20
    /// gives "7,200 rpm". Values 2 to 0x0400 and 0xFFFF read as Reserved.
    /// </summary>
    private static string DescribeRotationRate(ushort value) => value switch
    {
        0 => "Not reported",
        1 => "Non-rotating media (SSD)",
        >= 0x0401 and <= 0xFFFE => $"{Count(value)} rpm",
        _ => Reserved
    };

    /// <summary>
    /// Lists the Serial transport versions set in bits 0 to 10 of word 222, newest first. For
    /// example, 0x10FF sets bits 0 to 7 and gives "SATA 3.2, SATA 3.1, ..., ATA8-AST". Non-serial
    /// or unreported words give no note.
    /// </summary>
    private static string? DescribeTransport(ushort value)
    {
        // The top nibble must equal 1 (Serial); Parallel and PCIe transports have no version table
        // here.
        if (value is 0 or 0xFFFF || value >> 12 != 0x1)
        {
            return null;
        }

        // Only bits 0 to 10 are tested; the range length follows the table size.
        var supported = Enumerable.Range(0, SerialTransports.Length)
            .Where(it => (value & (1 << it)) != 0)
            .Select(it => SerialTransports[it])
            .Reverse()
            .ToList();

        // Null when the transport is Serial but no version bit is set, e.g. 0x1000.
        return supported.Count == 0 ? null : string.Join(", ", supported);
    }

    /// <summary>
    /// Holds the private 512-byte copy and collects the rows. Words are read little-endian straight
    /// from the array. Every adding method returns this, so Describe can chain calls in word order.
    /// </summary>
    private sealed class FieldList(byte[] data)
    {
        /// <summary>
        /// Width of one IDENTIFY word. Used for the AddBits start position and for the shift
        /// between words in ReadWords.
        /// </summary>
        private const int WordBits = 16;

        /// <summary>
        /// Rows in insertion order; Describe returns this list itself.
        /// </summary>
        public List<IdentifyField> Items { get; } = new();

        /// <summary>
        /// Decides the bytes per logical sector from words 106 and 117:118 on every read. Describe
        /// reads it once.
        /// </summary>
        public uint LogicalSectorSize
        {
            get
            {
                // Word 106 must carry the validity signature before its bit 12 can be trusted.
                var info = ReadWord(106);
                // Bits 15:14 must be 01b, and bit 12 ("logical sector longer than 256 words") must
                // be set.
                var valid = (info & 0xC000) == 0x4000 && (info & 0x1000) != 0;
                // Words 117:118 count 16-bit words, with word 117 in the low half; the cast keeps
                // all 32 bits of the pair.
                var words = (uint)ReadWords(117, 118);

                // For example, a valid word 106 with 2048 words gives 4096 bytes. A signature of
                // 00b or 11b, a clear bit 12, or a zero count falls back to 512.
                return valid && words > 0 ? words * 2 : SectorSize;
            }
        }

        /// <summary>
        /// For words that have bit fields but no whole-word meaning.
        /// </summary>
        public FieldList Word(int word, string name, params BitField[] bits) => Word(word, name, null, bits);

        /// <summary>
        /// Adds the word row with its 4-digit hex value and an optional note from describe, then
        /// the bit rows. The whole-word describer and the bit fields both get the same raw value.
        /// </summary>
        public FieldList Word(int word, string name, Func<ushort, string?>? describe, params BitField[] bits)
        {
            var value = ReadWord(word);
            // Word rows carry the word number as their range and pass false in the flag that bit
            // rows set to true; the tooltip is looked up by word number.
            Items.Add(new(FormatRange(word, word), name, value.ToString("X4"), false, ToNote(describe?.Invoke(value)), AtaIdentifyTooltipLookup.ForWord(word)));

            // Bit rows must follow their word row directly, so they are added only after it.
            AddBits(word, value, bits);
            return this;
        }

        /// <summary>
        /// Reads first:last as one little-endian number, with the lowest word least significant,
        /// and adds a single row without bit fields.
        /// </summary>
        public FieldList Words(int first, int last, string name, Func<ulong, string?> describe)
        {
            var value = ReadWords(first, last);
            // Padded to 4 hex digits per word. For example, words 60:61 holding 0x0000 and 0x1000
            // read as 0x10000000, which shows as "10000000".
            var hex = value.ToString("X").PadLeft((last - first + 1) * 4, '0');
            // The tooltip is keyed by the first word of the range.
            Items.Add(new(FormatRange(first, last), name, hex, false, ToNote(describe(value)), AtaIdentifyTooltipLookup.ForWord(first)));

            return this;
        }

        /// <summary>
        /// Builds a string two characters per word, high byte first, so word bytes 'B','A' at
        /// offsets 2w and 2w+1 give "AB".
        /// </summary>
        public FieldList Ascii(int first, int last, string name)
        {
            // Two characters per word, so no reallocation is needed.
            var sb = new StringBuilder((last - first + 1) * 2);
            for (var word = first; word <= last; word++)
            {
                // The odd (high) byte comes before the even (low) byte to undo the ATA byte
                // packing.
                sb.Append(ToChar(data[(word * 2) + 1])).Append(ToChar(data[word * 2]));
            }

            // Trim removes the space padding, including unprintable bytes already turned into
            // spaces at either end. Text rows never get a note.
            Items.Add(new(FormatRange(first, last), name, sb.ToString().Trim(), false, null, AtaIdentifyTooltipLookup.ForWord(first)));
            return this;
        }

        /// <summary>
        /// Concatenates the words as 4-digit hex in rising word order without separators. Unlike
        /// Words, the first word is the most significant, so words 108 to 111 give 16 digits.
        /// </summary>
        public FieldList Wwn(int first, int last, string name)
        {
            var sb = new StringBuilder((last - first + 1) * 4);
            for (var word = first; word <= last; word++)
            {
                sb.Append(ReadWord(word).ToString("X4"));
            }

            Items.Add(new(FormatRange(first, last), name, sb.ToString(), false, null, AtaIdentifyTooltipLookup.ForWord(first)));
            // Returns itself so Describe can keep chaining.
            return this;
        }

        /// <summary>
        /// Dumps each word as 4-digit hex separated by single spaces, with no interpretation, e.g.
        /// for the vendor-specific words 129 to 159.
        /// </summary>
        public FieldList Raw(int first, int last, string name)
        {
            // Four hex digits plus one separator per word.
            var sb = new StringBuilder((last - first + 1) * 5);
            for (var word = first; word <= last; word++)
            {
                // The separator goes before every word except the first, so the result has no
                // leading or trailing space.
                sb.Append(sb.Length == 0 ? string.Empty : " ").Append(ReadWord(word).ToString("X4"));
            }

            Items.Add(new(FormatRange(first, last), name, sb.ToString(), false, null, AtaIdentifyTooltipLookup.ForWord(first)));
            return this;
        }

        /// <summary>
        /// Checks the word 255 checksum, but only when its low byte is the 0xA5 signature. The sum
        /// of all 512 bytes, including the checksum byte itself, must be 0 mod 256. It is an
        /// instance method because it needs the buffer; Describe passes it as
        /// fields.DescribeIntegrity.
        /// </summary>
        public string DescribeIntegrity(ushort value)
        {
            // Without the 0xA5 signature the high byte carries no checksum, so nothing is
            // verified.
            if ((value & 0xFF) != 0xA5)
            {
                return "Not used";
            }

            var sum = 0;
            // Covers the whole 512-byte copy, word 255 included, which is what makes a correct
            // checksum sum to zero.
            foreach (var it in data)
            {
                sum += it;
            }

            // For example, if bytes 0 to 510 sum to 0x1234, a correct checksum byte is 0xCC, since
            // 0x34 + 0xCC = 0x100.
            return (sum & 0xFF) == 0 ? "Checksum is correct" : "Checksum is wrong";
        }

        /// <summary>
        /// Emits the declared fields from high bits to low and fills each gap between them with a
        /// Reserved row. The declared order does not matter, because the fields are sorted by High
        /// first.
        /// </summary>
        private void AddBits(int word, ushort value, BitField[] bits)
        {
            // A word with no declared fields, such as 65 or 223, gets no bit rows at all, not even
            // a Reserved filler.
            if (bits.Length == 0)
            {
                return;
            }

            // The highest bit not yet covered; it starts at 15.
            var expected = WordBits - 1;
            // OrderByDescending keeps the rows in falling bit order, so ValidWord sorts to the top
            // wherever it sits in the argument list.
            foreach (var bit in bits.OrderByDescending(it => it.High))
            {
                // A gap above this field exists only when its top bit is below the next uncovered
                // bit.
                if (bit.High < expected)
                {
                    // For example, word 64 declares only bits 1 and 0, so a "Bit 15:2 - Reserved"
                    // row comes first.
                    AddBit(word, value, new(expected, bit.High + 1, AtaIdentifyCatalog.Reserved, null));
                }

                AddBit(word, value, bit);
                // The next uncovered bit sits just below this field; it becomes -1 once bit 0 is
                // covered.
                expected = bit.Low - 1;
            }

            // A gap remains at the bottom when the lowest declared field stops above bit 0. Word
            // 91, with only bits 7:0, needs no trailing filler but gets a leading 15:8 one.
            if (expected >= 0)
            {
                // For example, word 77's lowest field is bit 0, so nothing is added, while word
                // 106's bits 11:4 gap is filled in the loop.
                AddBit(word, value, new(expected, 0, AtaIdentifyCatalog.Reserved, null));
            }
        }

        /// <summary>
        /// Extracts a field by shifting right by Low and masking Width bits. For example, value
        /// 0x1234 with field 15:12 gives 0x1234 &gt;&gt; 12 = 1, masked with 0xF.
        /// </summary>
        private void AddBit(int word, ushort value, BitField bit)
        {
            // The mask is built in 64 bits, so widths up to 16 cannot overflow the shift.
            var bits = (ulong)(value >> bit.Low) & ((1UL << bit.Width) - 1);
            // Bit rows leave the range column empty and put "Bit n" or "Bit h:l" before the name.
            // The describer receives the extracted field value, not the whole word.
            Items.Add(new(string.Empty, FormatBits(bit) + " - " + bit.Name, FormatBitValue(bits, bit), true, ToNote(bit.Describe?.Invoke(bits)), AtaIdentifyTooltipLookup.ForBits(word, bit.High, bit.Name)));
        }

        /// <summary>
        /// Binary fields are padded to their width, and others to whole hex digits. For example, an
        /// 8-bit field 0x05 gives "05", and the 3-bit SATA speed 2 gives "2".
        /// </summary>
        private static string FormatBitValue(ulong bits, BitField bit)
        {
            return bit.ReadsInBinary
                ? Convert.ToString((long)bits, 2).PadLeft(bit.Width, '0')
                : bits.ToString("X").PadLeft((bit.Width + 3) / 4, '0');
        }

        /// <summary>
        /// Turns both null and empty describer results into null, so a row either has a real note
        /// or none.
        /// </summary>
        private static string? ToNote(string? meaning) => string.IsNullOrEmpty(meaning) ? null : meaning;

        /// <summary>
        /// Single bits read "Bit 5"; ranges read "Bit 15:8" with the high bit first.
        /// </summary>
        private static string FormatBits(BitField bit) => bit.Width == 1 ? $"Bit {bit.Low}" : $"Bit {bit.High}:{bit.Low}";

        /// <summary>
        /// A single word shows as "47", a range as "60:61".
        /// </summary>
        private static string FormatRange(int first, int last) => first == last ? $"{first}" : $"{first}:{last}";

        /// <summary>
        /// Keeps printable ASCII 0x20 to 0x7E and replaces every other byte with a space, so
        /// control or high bytes never reach the row text.
        /// </summary>
        private static char ToChar(byte value) => value is >= (byte)' ' and < 0x7F ? (char)value : ' ';

        /// <summary>
        /// Little-endian: the low byte is at offset 2 × word and the high byte at the next offset.
        /// </summary>
        private ushort ReadWord(int word) => (ushort)(data[word * 2] | (data[(word * 2) + 1] << 8));

        /// <summary>
        /// Assembles words first:last into one number, with the first word in the lowest 16 bits.
        /// Four words fill 64 bits, and no range passed here is longer.
        /// </summary>
        private ulong ReadWords(int first, int last)
        {
            // Starting at zero means the first shift carries in nothing.
            var value = 0UL;
            // Going from last down to first lets each shift push earlier words upward, so word 103
            // ends up in bits 63:48 for the range 100:103.
            for (var word = last; word >= first; word--)
            {
                // Each step shifts the value up by 16 bits and ORs in the next lower word.
                value = (value << WordBits) | ReadWord(word);
            }

            // For example, words 117:118 holding 0x0800 and 0x0000 give 0x800, i.e. 2048 words.
            return value;
        }
    }

    /// <summary>
    /// An inclusive bit range of one word, with a display name and an optional function from the
    /// extracted value to a note. IsBinary forces binary output even for wide fields, as ValidWord
    /// does.
    /// </summary>
    private readonly record struct BitField(int High, int Low, string Name, Func<ulong, string?>? Describe, bool IsBinary = false)
    {
        /// <summary>
        /// Field 15:8 has width 8; a single bit has width 1.
        /// </summary>
        public int Width => High - Low + 1;

        /// <summary>
        /// Single bits, explicit binary fields, and fields named Obsolete, Retired, Vendor specific
        /// or starting with Reserved print in binary. Every other multi-bit field prints in hex.
        /// </summary>
        public bool ReadsInBinary => IsBinary || Width == 1 || Name is Obsolete or Retired or VendorSpecific || Name.StartsWith(Reserved, StringComparison.Ordinal);
    }
}
