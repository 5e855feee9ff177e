/*
 * Turns raw NVMe Identify Controller and Identify Namespace buffers of 4096 bytes into flat,
 * ordered lists of labelled rows for display. Each Describe method checks the length and copies
 * the bytes into a FieldList. It then chains calls that each append one row for an inclusive byte
 * range, followed by sub-rows for named bit fields, with the gaps between them filled as reserved.
 * Multi-byte values are read little-endian and shown most significant byte first. FieldList
 * remembers the key of the latest top-level row, so nested rows look up their tooltips under that
 * key and must be added right after their parent.
 */
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Infrastructure.Native.NVMe;

/// <summary>
/// Holds no state, so every call builds and returns a fresh list of rows.
/// </summary>
public static class NvmeIdentifyCatalog
{
    /// <summary>
    /// Each power state descriptor is 32 bytes and starts at byte 2048. At most 32 are read, so the
    /// last one ends at byte 3071, just before the vendor area at 3072.
    /// </summary>
    private const int PowerStateDescriptorsOffset = 2048;
    private const int PowerStateDescriptorLength = 32;
    /// <summary>
    /// Offset of the NPSS byte. It is also listed as a plain row, and the loop reads it to decide
    /// how many descriptors to list.
    /// </summary>
    private const int PowerStateCountOffset = 263;
    /// <summary>
    /// LBA format descriptors are 4 bytes each and start at byte 128. NLBAF at byte 25 and FLBAS at
    /// byte 26 choose how many are listed and which one is marked in use.
    /// </summary>
    private const int LbaFormatsOffset = 128;
    private const int LbaFormatLength = 4;
    private const int LbaFormatCountOffset = 25;
    private const int FormattedLbaSizeOffset = 26;
    /// <summary>
    /// Caps the format loop at 64 entries, so the list ends by byte 383 (128 + 64 * 4 - 1).
    /// </summary>
    private const int MaxLbaFormats = 64;
    /// <summary>
    /// Name given to filler bit ranges. FormatBitValue compares against it to show those ranges in
    /// binary.
    /// </summary>
    private const string Reserved = "Reserved";

    /// <summary>
    /// Rows come out in chain order: fixed fields by rising offset, then one group per power state,
    /// then the vendor area. Byte ranges the chain skips, such as 102 to 110, produce no row.
    /// </summary>
    public static IReadOnlyList<IdentifyField> DescribeController(ReadOnlySpan<byte> data)
    {
        // Longer buffers are accepted, but no offset past 4095 is read.
        EnsureLength(data, 4096);
        // The span is copied to an array because a ReadOnlySpan cannot be stored as a field of a
        // class like FieldList.
        var fields = new FieldList(data.ToArray());

        fields
            .Number(0, 1, "PCI Vendor ID (VID)")
            .Number(2, 3, "PCI Subsystem Vendor ID (SSVID)")
            .Ascii(4, 23, "Serial Number (SN)")
            .Ascii(24, 63, "Model Number (MN)")
            .Ascii(64, 71, "Firmware Revision (FR)")
            .Number(72, 72, "Recommended Arbitration Burst (RAB)")
            .Number(73, 75, "IEEE OUI Identifier (IEEE)")
            .Number(76, 76, "Controller Multi-Path I/O and Namespace Sharing Capabilities (CMIC)",
                Bit(3, "Asymmetric Namespace Access Reporting Support (ANARS)"),
                Bit(2, "Controller is associated with an SR-IOV Virtual Function (FT)"),
                Bit(1, "NVM subsystem may contain two or more controllers (MCTRS)"),
                Bit(0, "NVM subsystem may contain two or more ports (MPORTS)"))
            .Number(77, 77, "Maximum Data Transfer Size (MDTS)")
            .Number(78, 79, "Controller ID (CNTLID)")
            .Number(80, 83, "Version (VER)",
                 Bits(31, 16, "Major Version Number (MJR)"), Bits(15, 8, "Minor Version Number (MNR)"), Bits(7, 0, "Tertiary Version Number (TER)"))
            .Number(84, 87, "RTD3 Resume Latency (RTD3R)")
            .Number(88, 91, "RTD3 Entry Latency (RTD3E)")
            .Number(92, 95, "Optional Asynchronous Events Supported (OAES)",
                Bit(31, "Discovery Log Page Change Notification (DLPCN)"),
                Bit(27, "Zone Descriptor Changed Notices (ZDCN)"),
                Bit(15, "Normal NVM Subsystem Shutdown Event (NNSSHDN)"),
                Bit(14, "Endurance Group Event Aggregate Log Page Change Notices (EGEALCN)"),
                Bit(13, "LBA Status Information Alert Notices (LSIAN)"),
                Bit(12, "Predictable Latency Event Aggregate Log Change Notices (PLEALCN)"),
                Bit(11, "Asymmetric Namespace Access Change Notices (ANACN)"),
                Bit(9, "Firmware Activation Notices (FAN)"),
                Bit(8, "Namespace Attribute Notices (NSAN)"))
            .Number(96, 99, "Controller Attributes (CTRATT)",
                Bit(15, "Extended LBA Formats Supported (ELBAS)"),
                Bit(14, "Delete NVM Set (DNVMS)"),
                Bit(13, "Delete Endurance Group (DEG)"),
                Bit(12, "Variable Capacity Management (VCM)"),
                Bit(11, "Fixed Capacity Management (FCM)"),
                Bit(10, "Multi-Domain Subsystem (MDS)"),
                Bit(9, "UUID List (UUIDL)"),
                Bit(8, "SQ Associations (SQA)"),
                Bit(7, "Namespace Granularity (NG)"),
                Bit(6, "Traffic Based Keep Alive Support (TBKAS)"),
                Bit(5, "Predictable Latency Mode (PLM)"),
                Bit(4, "Endurance Groups (EGS)"),
                Bit(3, "Read Recovery Levels (RRLVLS)"),
                Bit(2, "NVM Sets (NSETS)"),
                Bit(1, "Non-Operational Power State Permissive Mode (NOPSPM)"),
                Bit(0, "128-bit Host Identifier (HIDS)"))
            .Number(100, 101, "Read Recovery Levels Supported (RRLS)")
            .Number(111, 111, "Controller Type (CNTRLTYPE)")
            .Raw(112, 127, "FRU Globally Unique Identifier (FGUID)")
            .Number(128, 129, "Command Retry Delay Time 1 (CRDT1)")
            .Number(130, 131, "Command Retry Delay Time 2 (CRDT2)")
            .Number(132, 133, "Command Retry Delay Time 3 (CRDT3)")
            .Number(253, 253, "NVM Subsystem Report (NVMSR)",
                Bit(1, "NVMe Enclosure (NVMEE)"), Bit(0, "NVMe Storage Device (NVMESD)"))
            .Number(254, 254, "VPD Write Cycle Information (VWCI)",
                Bit(7, "VPD Write Cycles Remaining Valid (VWCRV)"), Bits(6, 0, "VPD Write Cycles Remaining (VWCR)"))
            .Number(255, 255, "Management Endpoint Capabilities (MEC)",
                Bit(1, "PCIe Port Management Endpoint (PCIEME)"), Bit(0, "SMBus/I2C Port Management Endpoint (SMBUSME)"))
            .Number(256, 257, "Optional Admin Command Support (OACS)",
                Bit(10, "Command and Feature Lockdown"),
                Bit(9, "Get LBA Status"),
                Bit(8, "Doorbell Buffer Config"),
                Bit(7, "Virtualization Management"),
                Bit(6, "NVMe-MI Send and NVMe-MI Receive"),
                Bit(5, "Directives"),
                Bit(4, "Device Self-test"),
                Bit(3, "Namespace Management"),
                Bit(2, "Firmware Commit and Firmware Image Download"),
                Bit(1, "Format NVM"),
                Bit(0, "Security Send and Security Receive"))
            .Number(258, 258, "Abort Command Limit (ACL)")
            .Number(259, 259, "Asynchronous Event Request Limit (AERL)")
            .Number(260, 260, "Firmware Updates (FRMW)",
                Bit(5, "Support Multiple Update Detection (SMUD)"),
                Bit(4, "Firmware activation without a reset"),
                Bits(3, 1, "Number of firmware slots"),
                Bit(0, "First firmware slot is read only"))
            .Number(261, 261, "Log Page Attributes (LPA)",
                Bit(6, "Telemetry Data Area 4 Support (DA4S)"),
                Bit(5, "Log Pages Supported log page (LSPS)"),
                Bit(4, "Persistent Event log (PELS)"),
                Bit(3, "Telemetry Host-Initiated and Controller-Initiated log pages (TELS)"),
                Bit(2, "Extended data for Get Log Page (EDLP)"),
                Bit(1, "Commands Supported and Effects log page (CSEL)"),
                Bit(0, "SMART / Health log page per namespace (SMARTS)"))
            .Number(262, 262, "Error Log Page Entries (ELPE)")
            .Number(263, 263, "Number of Power States Support (NPSS)")
            .Number(264, 264, "Admin Vendor Specific Command Configuration (AVSCC)",
                Bit(0, "Admin vendor specific commands use the standard format"))
            .Number(265, 265, "Autonomous Power State Transition Attributes (APSTA)",
                Bit(0, "Autonomous power state transitions supported"))
            .Number(266, 267, "Warning Composite Temperature Threshold (WCTEMP)")
            .Number(268, 269, "Critical Composite Temperature Threshold (CCTEMP)")
            .Number(270, 271, "Maximum Time for Firmware Activation (MTFA)")
            .Number(272, 275, "Host Memory Buffer Preferred Size (HMPRE)")
            .Number(276, 279, "Host Memory Buffer Minimum Size (HMMIN)")
            .Number(280, 295, "Total NVM Capacity (TNVMCAP)")
            .Number(296, 311, "Unallocated NVM Capacity (UNVMCAP)")
            .Number(312, 315, "Replay Protected Memory Block Support (RPMBS)",
                Bits(31, 24, "Access Size"), Bits(23, 16, "Total Size"), Bits(5, 3, "Authentication Method"), Bits(2, 0, "Number of RPMB Units"))
            .Number(316, 317, "Extended Device Self-test Time (EDSTT)")
            .Number(318, 318, "Device Self-test Options (DSTO)", Bit(0, "Only one device self-test operation at a time"))
            .Number(319, 319, "Firmware Update Granularity (FWUG)")
            .Number(320, 321, "Keep Alive Support (KAS)")
            .Number(322, 323, "Host Controlled Thermal Management Attributes (HCTMA)",
                Bit(0, "Host controlled thermal management supported"))
            .Number(324, 325, "Minimum Thermal Management Temperature (MNTMT)")
            .Number(326, 327, "Maximum Thermal Management Temperature (MXTMT)")
            .Number(328, 331, "Sanitize Capabilities (SANICAP)",
                Bits(31, 30, "No-Deallocate Modifies Media After Sanitize (NODMMAS)"), Bit(29, "No-Deallocate Inhibited (NDI)"),
                Bit(2, "Overwrite Support (OWS)"), Bit(1, "Block Erase Support (BES)"), Bit(0, "Crypto Erase Support (CES)"))
            .Number(332, 335, "Host Memory Buffer Minimum Descriptor Entry Size (HMMINDS)")
            .Number(336, 337, "Host Memory Maximum Descriptors Entries (HMMAXD)")
            .Number(338, 339, "NVM Set Identifier Maximum (NSETIDMAX)")
            .Number(340, 341, "Endurance Group Identifier Maximum (ENDGIDMAX)")
            .Number(342, 342, "ANA Transition Time (ANATT)")
            .Number(343, 343, "Asymmetric Namespace Access Capabilities (ANACAP)",
                Bit(7, "Non-zero ANAGRPID in Namespace Management"), Bit(6, "ANAGRPID does not change while attached"),
                Bit(4, "ANA Change state"), Bit(3, "ANA Persistent Loss state"), Bit(2, "ANA Inaccessible state"),
                Bit(1, "ANA Non-Optimized state"), Bit(0, "ANA Optimized state"))
            .Number(344, 347, "ANA Group Identifier Maximum (ANAGRPMAX)")
            .Number(348, 351, "Number of ANA Group Identifiers (NANAGRPID)")
            .Number(352, 355, "Persistent Event Log Size (PELS)")
            .Number(356, 357, "Domain Identifier (DOMAINID)")
            .Number(368, 383, "Max Endurance Group Capacity (MEGCAP)")
            .Number(512, 512, "Submission Queue Entry Size (SQES)",
                Bits(7, 4, "Maximum Submission Queue Entry Size"), Bits(3, 0, "Required Submission Queue Entry Size"))
            .Number(513, 513, "Completion Queue Entry Size (CQES)",
                Bits(7, 4, "Maximum Completion Queue Entry Size"), Bits(3, 0, "Required Completion Queue Entry Size"))
            .Number(514, 515, "Maximum Outstanding Commands (MAXCMD)")
            .Number(516, 519, "Number of Namespaces (NN)")
            .Number(520, 521, "Optional NVM Command Support (ONCS)",
                Bit(8, "Copy"), Bit(7, "Verify"), Bit(6, "Timestamp feature"), Bit(5, "Reservations"),
                Bit(4, "Save field in Set Features and Select field in Get Features"),
                Bit(3, "Write Zeroes"), Bit(2, "Dataset Management"), Bit(1, "Write Uncorrectable"), Bit(0, "Compare"))
            .Number(522, 523, "Fused Operation Support (FUSES)", Bit(0, "Compare and Write fused operation"))
            .Number(524, 524, "Format NVM Attributes (FNA)",
                Bit(3, "Format NVM with NSID FFFFFFFFh not supported"), Bit(2, "Cryptographic erase supported"),
                Bit(1, "Secure erase applies to all namespaces"), Bit(0, "Format applies to all namespaces"))
            .Number(525, 525, "Volatile Write Cache (VWC)",
                Bits(2, 1, "Flush Behavior"), Bit(0, "Volatile write cache present"))
            .Number(526, 527, "Atomic Write Unit Normal (AWUN)")
            .Number(528, 529, "Atomic Write Unit Power Fail (AWUPF)")
            .Number(530, 530, "I/O Command Set Vendor Specific Command Configuration (ICSVSCC)",
                Bit(0, "Vendor specific I/O commands use the standard format"))
            .Number(531, 531, "Namespace Write Protection Capabilities (NWPC)",
                Bit(2, "Permanent Write Protect"), Bit(1, "Write Protect Until Power Cycle"), Bit(0, "No Write Protect and Write Protect"))
            .Number(532, 533, "Atomic Compare & Write Unit (ACWU)")
            .Number(534, 535, "Optional Copy Formats Supported (OCFS)", Bit(0, "Copy Format 0"))
            .Number(536, 539, "SGL Support (SGLS)",
                Bit(21, "Transport SGL Data Block"), Bit(20, "Address field as offset"), Bit(19, "MPTR containing an SGL descriptor"),
                Bit(18, "SGL length larger than the data"), Bit(17, "Byte aligned contiguous metadata buffer"), Bit(16, "SGL Bit Bucket descriptor"),
                Bit(2, "Keyed SGL Data Block descriptor"), Bits(1, 0, "SGL support"))
            .Number(540, 543, "Maximum Number of Allowed Namespaces (MNAN)")
            .Number(544, 559, "Maximum Domain Namespace Attachments (MAXDNA)")
            .Number(560, 563, "Maximum I/O Controller Namespace Attachments (MAXCNA)")
            .Ascii(768, 1023, "NVM Subsystem NVMe Qualified Name (SUBNQN)");

        // NPSS is zero-based, so 1 is added. A value of 4 lists 5 descriptors. The cap uses the
        // value 32, which keeps a byte of 255 from running into the vendor area.
        var lastPowerState = Math.Min(data[PowerStateCountOffset] + 1, PowerStateDescriptorLength);
        for (var index = 0; index < lastPowerState; index++)
        {
            // Descriptor 2, for example, starts at 2048 + 2 * 32 = 2112 and spans bytes 2112 to
            // 2143.
            fields.PowerState(PowerStateDescriptorsOffset + index * PowerStateDescriptorLength, index);
        }

        // Shown as one unreversed hex string of 2048 characters.
        fields.Raw(3072, 4095, "Vendor Specific");
        return fields.Items;
    }

    /// <summary>
    /// Same flow as the controller variant, with the namespace fields, the LBA format table and a
    /// smaller vendor area at 3840 to 4095.
    /// </summary>
    public static IReadOnlyList<IdentifyField> DescribeNamespace(ReadOnlySpan<byte> data)
    {
        EnsureLength(data, 4096);
        var fields = new FieldList(data.ToArray());

        fields
            .Number(0, 7, "Namespace Size (NSZE)")
            .Number(8, 15, "Namespace Capacity (NCAP)")
            .Number(16, 23, "Namespace Utilization (NUSE)")
            .Number(24, 24, "Namespace Features (NSFEAT)",
                Bit(4, "Optimal Performance fields (OPTPERF)"),
                Bit(3, "NGUID and EUI64 are never reused (UIDREUSE)"),
                Bit(2, "Deallocated or Unwritten Logical Block error (DAE)"),
                Bit(1, "Namespace atomic fields (NSABP)"),
                Bit(0, "Thin Provisioning (THINP)"))
            .Number(LbaFormatCountOffset, LbaFormatCountOffset, "Number of LBA Formats (NLBAF)")
            .Number(FormattedLbaSizeOffset, FormattedLbaSizeOffset, "Formatted LBA Size (FLBAS)",
                Bits(6, 5, "Format Index, most significant bits"),
                Bit(4, "Metadata transferred at the end of the data LBA"),
                Bits(3, 0, "Format Index, least significant bits"))
            .Number(27, 27, "Metadata Capabilities (MC)",
                Bit(1, "Metadata as a separate buffer"), Bit(0, "Metadata as part of an extended data LBA"))
            .Number(28, 28, "End-to-end Data Protection Capabilities (DPC)",
                Bit(4, "Protection information in the last bytes of metadata"),
                Bit(3, "Protection information in the first bytes of metadata"),
                Bit(2, "Protection Information Type 3"),
                Bit(1, "Protection Information Type 2"),
                Bit(0, "Protection Information Type 1"))
            .Number(29, 29, "End-to-end Data Protection Type Settings (DPS)",
                Bit(3, "Protection information in the first bytes of metadata"), Bits(2, 0, "Protection Information Type"))
            .Number(30, 30, "Namespace Multi-path I/O and Namespace Sharing Capabilities (NMIC)",
                Bit(0, "Namespace may be attached to two or more controllers"))
            .Number(31, 31, "Reservation Capabilities (RESCAP)",
                Bit(7, "Ignore Existing Key"),
                Bit(6, "Exclusive Access - All Registrants"),
                Bit(5, "Write Exclusive - All Registrants"),
                Bit(4, "Exclusive Access - Registrants Only"),
                Bit(3, "Write Exclusive - Registrants Only"),
                Bit(2, "Exclusive Access"),
                Bit(1, "Write Exclusive"),
                Bit(0, "Persist Through Power Loss"))
            .Number(32, 32, "Format Progress Indicator (FPI)",
                Bit(7, "Format progress reported"), Bits(6, 0, "Percentage remaining to be formatted"))
            .Number(33, 33, "Deallocate Logical Block Features (DLFEAT)",
                Bit(4, "Guard field set to the CRC of the deallocated data"),
                Bit(3, "Write Zeroes may deallocate"),
                Bits(2, 0, "Read behavior of deallocated blocks"))
            .Number(34, 35, "Namespace Atomic Write Unit Normal (NAWUN)")
            .Number(36, 37, "Namespace Atomic Write Unit Power Fail (NAWUPF)")
            .Number(38, 39, "Namespace Atomic Compare & Write Unit (NACWU)")
            .Number(40, 41, "Namespace Atomic Boundary Size Normal (NABSN)")
            .Number(42, 43, "Namespace Atomic Boundary Offset (NABO)")
            .Number(44, 45, "Namespace Atomic Boundary Size Power Fail (NABSPF)")
            .Number(46, 47, "Namespace Optimal I/O Boundary (NOIOB)")
            .Number(48, 63, "NVM Capacity (NVMCAP)")
            .Number(64, 65, "Namespace Preferred Write Granularity (NPWG)")
            .Number(66, 67, "Namespace Preferred Write Alignment (NPWA)")
            .Number(68, 69, "Namespace Preferred Deallocate Granularity (NPDG)")
            .Number(70, 71, "Namespace Preferred Deallocate Alignment (NPDA)")
            .Number(72, 73, "Namespace Optimal Write Size (NOWS)")
            .Number(74, 75, "Maximum Single Source Range Length (MSSRL)")
            .Number(76, 79, "Maximum Copy Length (MCL)")
            .Number(80, 80, "Maximum Source Range Count (MSRC)")
            .Number(92, 95, "ANA Group Identifier (ANAGRPID)")
            .Number(99, 99, "Namespace Attributes (NSATTR)", Bit(0, "Namespace is write protected"))
            .Number(100, 101, "NVM Set Identifier (NVMSETID)")
            .Number(102, 103, "Endurance Group Identifier (ENDGID)")
            .Raw(104, 119, "Namespace Globally Unique Identifier (NGUID)")
            .Raw(120, 127, "IEEE Extended Unique Identifier (EUI64)");

        // FLBAS splits the in-use format index across two bit groups, so both groups are combined
        // to get the index.
        byte formattedLbaSize = data[FormattedLbaSizeOffset];
        // Bits 3:0 give the low four bits of the index and bits 6:5 give the next two. For FLBAS
        // 0x61, the result is 1 | (3 << 4) = 49.
        int formatInUse = (formattedLbaSize & 0x0F) | (((formattedLbaSize >> 5) & 0x03) << 4);
        // NLBAF is zero-based. A value of 3 lists formats 0 to 3 at bytes 128, 132, 136 and 140.
        var formatCount = Math.Min(data[LbaFormatCountOffset] + 1, MaxLbaFormats);
        for (var index = 0; index < formatCount; index++)
        {
            // Only the entry whose index equals formatInUse gets the in-use suffix. If the index
            // is beyond formatCount, no entry is marked.
            fields.LbaFormat(LbaFormatsOffset + index * LbaFormatLength, index, index == formatInUse);
        }

        fields.Raw(3840, 4095, "Vendor Specific");
        return fields.Items;
    }

    /// <summary>
    /// Shorthand for a one-bit field. High and Low are equal, so Width is 1 and the value prints in
    /// binary.
    /// </summary>
    private static BitField Bit(int bit, string name) => new(bit, bit, name);

    /// <summary>
    /// Both bounds are inclusive and given high first. For example, Bits(6, 0) covers seven bits.
    /// </summary>
    private static BitField Bits(int high, int low, string name) => new(high, low, name);

    /// <summary>
    /// Rejects short buffers before any indexing, so later reads up to the given length cannot run
    /// out of range.
    /// </summary>
    private static void EnsureLength(ReadOnlySpan<byte> data, int length)
    {
        if (data.Length < length)
        {
            throw new ArgumentException($"Identify data must be at least {length} bytes", nameof(data));
        }
    }

    /// <summary>
    /// Describes an inclusive bit range within a field value. Width counts both ends, so 31:16
    /// gives 16.
    /// </summary>
    private readonly record struct BitField(int High, int Low, string Name)
    {
        public int Width => High - Low + 1;
    }

    /// <summary>
    /// Fluent builder whose public methods append rows to Items in call order. Callers rely on that
    /// order both for display and for the parent key used by nested rows.
    /// </summary>
    private sealed class FieldList
    {
        private readonly byte[] data;
        /// <summary>
        /// Key of the most recent top-level row. Add overwrites it, and Nested, NestedBits and
        /// AddBit read it to look up their tooltips.
        /// </summary>
        private string parent = string.Empty;

        public FieldList(byte[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// The same list is returned to callers, so rows added later would show up in it.
        /// </summary>
        public List<IdentifyField> Items { get; } = [];

        /// <summary>
        /// Derives the tooltip key from the display name and delegates to the private overload,
        /// which reads the value and expands the bit fields.
        /// </summary>
        public FieldList Number(int first, int last, string name, params BitField[] bits)
        {
            return Number(first, last, name, NvmeIdentifyTooltips.KeyOf(name), bits);
        }

        /// <summary>
        /// The range is inclusive, so 4 to 23 passes 20 bytes to the ASCII reader.
        /// </summary>
        public FieldList Ascii(int first, int last, string name)
        {
            Add(first, last, name, NvmeIdentifyTooltips.KeyOf(name), NvmeIdentifyControllerParser.ReadAscii(data.AsSpan(first, last - first + 1)));
            return this;
        }

        /// <summary>
        /// Unlike ReadHex, bytes are printed in stored order, not reversed. This suits identifiers
        /// such as the GUID and EUI64 rather than numbers.
        /// </summary>
        public FieldList Raw(int first, int last, string name)
        {
            Add(first, last, name, NvmeIdentifyTooltips.KeyOf(name), Convert.ToHexString(data, first, last - first + 1));
            return this;
        }

        /// <summary>
        /// Treats each 4-byte descriptor as a little-endian 32-bit value. For bytes 00 00 09 00,
        /// LBADS shows 09, MS shows 0000, RP shows 0, and AddBits fills bits 31:26 as reserved.
        /// </summary>
        public void LbaFormat(int offset, int index, bool inUse)
        {
            // The label changes with index and usage, so the fixed key "LBAF" is passed below
            // instead of one derived from the label.
            string label = $"LBA Format {index} Support (LBAF{index})" + (inUse ? " — in use" : string.Empty);
            Number(offset, offset + LbaFormatLength - 1, label, "LBAF",
                Bits(25, 24, "Relative Performance (RP)"),
                Bits(23, 16, "LBA Data Size (LBADS)"),
                Bits(15, 0, "Metadata Size (MS)"));
        }

        /// <summary>
        /// Adds a parent row with an empty value, then sub-rows at fixed offsets within the
        /// descriptor. Unlike AddBits, this path does not fill reserved gaps.
        /// </summary>
        public void PowerState(int offset, int index)
        {
            // Must come first: Add sets parent to "PSD", which every nested tooltip lookup below
            // uses.
            Add(offset, offset + PowerStateDescriptorLength - 1, $"Power State {index} Descriptor (PSD{index})", "PSD", string.Empty);

            Nested(offset + 0, 2, "Maximum Power (MP)");
            // Bit positions in NestedBits count within the single byte at the given offset, not
            // within a wider value.
            NestedBits(offset + 3, Bit(0, "Max Power Scale (MXPS)"));
            NestedBits(offset + 3, Bit(1, "Non-Operational State (NOPS)"));
            Nested(offset + 4, 4, "Entry Latency (ENLAT)");
            Nested(offset + 8, 4, "Exit Latency (EXLAT)");
            NestedBits(offset + 12, Bits(4, 0, "Relative Read Throughput (RRT)"));
            NestedBits(offset + 13, Bits(4, 0, "Relative Read Latency (RRL)"));
            NestedBits(offset + 14, Bits(4, 0, "Relative Write Throughput (RWT)"));
            NestedBits(offset + 15, Bits(4, 0, "Relative Write Latency (RWL)"));
            Nested(offset + 16, 2, "Idle Power (IDLP)");
            NestedBits(offset + 18, Bits(7, 6, "Idle Power Scale (IPS)"));
            Nested(offset + 20, 2, "Active Power (ACTP)");
            NestedBits(offset + 22, Bits(2, 0, "Active Power Workload (APW)"));
            NestedBits(offset + 22, Bits(7, 6, "Active Power Scale (APS)"));
        }

        private FieldList Number(int first, int last, string name, string key, params BitField[] bits)
        {
            Add(first, last, name, key, ReadHex(first, last));
            AddBits(first, last, bits);
            return this;
        }

        private void Add(int first, int last, string name, string key, string value)
        {
            // Setting the key here means that any Ascii, Raw, Number or PowerState call starts a
            // new group for the nested rows after it.
            parent = key;
            // Top-level rows pass false where nested rows pass true. The tooltip comes from the
            // key alone, without a child name.
            Items.Add(new IdentifyField(FormatRange(first, last), name, value,false, null, NvmeIdentifyTooltips.Get(key)));
        }

        private void Nested(int first, int length, string name)
        {
            // Takes a byte count, not an end offset. Maximum Power at offset 2048 with length 2
            // covers 2049:2048 and prints the high byte first.
            Items.Add(new IdentifyField(FormatRange(first, first + length - 1), name, ReadHex(first, first + length - 1),true,null, NvmeIdentifyTooltips.Get(parent, name)));
        }

        private void NestedBits(int offset, BitField bit)
        {
            // The value is the single byte at offset, so a bit range such as 7:6 is taken from
            // that byte alone.
            Items.Add(new IdentifyField(FormatRange(offset, offset), $"{FormatBits(bit)} - {bit.Name}", FormatBitValue(data[offset], bit),true, null, NvmeIdentifyTooltips.Get(parent, bit.Name)));
        }

        /// <summary>
        /// Walks the named fields from the highest bit down. Each gap above a field becomes a
        /// reserved row, so the rows together cover every bit of the value once.
        /// </summary>
        private void AddBits(int first, int last, BitField[] bits)
        {
            if (bits.Length == 0)
            {
                return;
            }

            ulong value = ReadValue(first, last);
            // Highest bit still unaccounted for. It starts at 7 for a one-byte field and at 31 for
            // a four-byte field.
            var expected = (last - first + 1) * 8 - 1;
            // Sorting lets bit lists be written in any order while the gaps are still found
            // top-down.
            foreach (BitField bit in bits.OrderByDescending(it => it.High))
            {
                // For CMIC, the first field is bit 3 while expected is 7, so bits 7:4 become a
                // reserved row. Adjacent fields, such as bits 2 and 1, leave no gap.
                if (bit.High < expected)
                {
                    AddBit(value, new BitField(expected, bit.High + 1, Reserved));
                }

                AddBit(value, bit);
                expected = bit.Low - 1;
            }

            // Covers low bits below the last named field. For example, RPMBS ends at bit 0, so
            // nothing is added, while a field ending at bit 8 would add a reserved row for 7:0.
            if (expected >= 0)
            {
                AddBit(value, new BitField(expected, 0, Reserved));
            }
        }

        private void AddBit(ulong value, BitField bit)
        {
            // Bit rows carry an empty range, so they appear under the byte range of the row above
            // them.
            Items.Add(new IdentifyField(string.Empty, $"{FormatBits(bit)} - {bit.Name}", FormatBitValue(value, bit), true, null, NvmeIdentifyTooltips.Get(parent, bit.Name)));
        }

        private static string FormatBitValue(ulong value, BitField bit)
        {
            // A full 64-bit width uses an all-ones mask directly, because in C# 1UL << 64 shifts
            // by zero and would give a zero mask.
            ulong mask = bit.Width >= 64 ? ulong.MaxValue : (1UL << bit.Width) - 1UL;
            // For VER bytes 00 04 01 00, the value is 0x00010400, so bits 15:8 yield 0x04 and bits
            // 31:16 yield 0x0001.
            ulong field = (value >> bit.Low) & mask;
            // Single bits and reserved ranges print in binary, zero-padded to the width, so
            // reserved 7:4 shows 0000. Other ranges print in uppercase hex padded to whole digits,
            // so a 16-bit field gets four digits.
            return bit.Width == 1 || bit.Name == Reserved
                ? Convert.ToString((long)field, 2).PadLeft(bit.Width, '0')
                : field.ToString("X").PadLeft((bit.Width + 3) / 4, '0');
        }

        /// <summary>
        /// Ranges print high:low, for example "Bit 31:16", while a single bit prints as "Bit 3".
        /// </summary>
        private static string FormatBits(BitField bit) => bit.Width != 1
            ? $"Bit {bit.High}:{bit.Low}"
            : $"Bit {bit.Low}";

        /// <summary>
        /// Builds a little-endian value from at most the first 8 bytes, since a ulong holds no
        /// more. Only bit extraction uses it, so wider fields keep their high bytes only in the hex
        /// text.
        /// </summary>
        private ulong ReadValue(int first, int last)
        {
            ulong value = 0;
            // Starts from the highest included byte and shifts left. For bytes 34 12 at offsets 0
            // and 1, the loop gives 0x1234.
            for (int index = Math.Min(last, first + 7); index >= first; index--)
            {
                value = (value << 8) | data[index];
            }

            return value;
        }

        /// <summary>
        /// Prints every byte of the range, high address first, so a 16-byte capacity field becomes
        /// 32 hex digits. Bytes 34 12 read as "1234".
        /// </summary>
        private string ReadHex(int first, int last)
        {
            var text = new System.Text.StringBuilder((last - first + 1) * 2);
            for (int index = last; index >= first; index--)
            {
                text.Append(data[index].ToString("X2"));
            }

            return text.ToString();
        }

        /// <summary>
        /// Multi-byte ranges print high end first, matching the bit notation, for example "3:0". A
        /// single byte prints as one number.
        /// </summary>
        private static string FormatRange(int first, int last) => first == last ? $"{first}" : $"{last}:{first}";
    }

}
