/*
 * Supplies localized tooltip text for NVMe Identify fields, keyed by field abbreviations or by
 * compound keys of the form "PARENT: child". A fixed ordinal dictionary maps each key to the name
 * of an entry in the aliased resources class, and Text resolves that name through its
 * ResourceManager. Showing a new field therefore needs both a resource entry and a dictionary row.
 * Callers either pass a full key to Get(string), or pass a parent key plus a display name to
 * Get(string, string), which reduces the name with KeyOf and joins the two with ": ". A key
 * without a row yields null rather than an exception.
 */
using System.Collections.ObjectModel;
using Resources = SelmeZa.Common.Properties.NvmeIdentifyTooltips;

namespace SelmeZa.Infrastructure.Native.NVMe;

/// <summary>
/// Descriptions of the NVMe Identify fields as they come from the NVM Express specification.
/// </summary>
public static class NvmeIdentifyTooltips
{
    /// <summary>
    /// Key of the power state descriptors.
    /// </summary>
    public const string PowerStateKey = "PSD";
    /// <summary>
    /// Key of the LBA formats.
    /// </summary>
    public const string LbaFormatKey = "LBAF";
    /// <summary>
    /// Get(string, string) compares the whole name against this string before building any key.
    /// Every field shown as exactly "Reserved", under any parent, gets the single
    /// Resources.Reserved text and needs no dictionary row. A name such as "Reserved (RSVD)" does
    /// not match and goes through the normal key lookup.
    /// </summary>
    private const string RESERVED_NAME = "Reserved";
    /// <summary>
    /// Keys match with StringComparer.Ordinal, so case, spacing and the ": " separator must be
    /// exact: "OACS: Format NVM" finds a row but "oacs: format nvm" or "OACS:Format NVM" does not.
    /// Values come from nameof, so each is a resource member name checked at compile time, and the
    /// text itself is read only when Text runs. Several keys may share one value, as CRDT1, CRDT2
    /// and CRDT3 all point to Crdt. The dictionary is wrapped once at type initialization and
    /// nothing writes to it later, so readers never see it change.
    /// </summary>
    private static readonly ReadOnlyDictionary<string, string> __ResourceNames = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        { "VID", nameof(Resources.Vid) },
        { "SSVID", nameof(Resources.Ssvid) },
        { "SN", nameof(Resources.Sn) },
        { "MN", nameof(Resources.Mn) },
        { "FR", nameof(Resources.Fr) },
        { "RAB", nameof(Resources.Rab) },
        { "IEEE", nameof(Resources.Ieee) },
        { "CMIC", nameof(Resources.Cmic) },
        { "CMIC: ANARS", nameof(Resources.Cmic_Anars) },
        { "CMIC: FT", nameof(Resources.Cmic_Ft) },
        { "CMIC: MCTRS", nameof(Resources.Cmic_Mctrs) },
        { "CMIC: MPORTS", nameof(Resources.Cmic_Mports) },
        { "MDTS", nameof(Resources.Mdts) },
        { "CNTLID", nameof(Resources.Cntlid) },
        { "VER", nameof(Resources.Ver) },
        { "VER: MJR", nameof(Resources.Ver_Mjr) },
        { "VER: MNR", nameof(Resources.Ver_Mnr) },
        { "VER: TER", nameof(Resources.Ver_Ter) },
        { "RTD3R", nameof(Resources.Rtd3r) },
        { "RTD3E", nameof(Resources.Rtd3e) },
        { "OAES", nameof(Resources.Oaes) },
        { "OAES: DLPCN", nameof(Resources.Oaes_Dlpcn) },
        { "OAES: ZDCN", nameof(Resources.Oaes_Zdcn) },
        { "OAES: NNSSHDN", nameof(Resources.Oaes_Nnsshdn) },
        { "OAES: EGEALCN", nameof(Resources.Oaes_Egealcn) },
        { "OAES: LSIAN", nameof(Resources.Oaes_Lsian) },
        { "OAES: PLEALCN", nameof(Resources.Oaes_Plealcn) },
        { "OAES: ANACN", nameof(Resources.Oaes_Anacn) },
        { "OAES: FAN", nameof(Resources.Oaes_Fan) },
        { "OAES: NSAN", nameof(Resources.Oaes_Nsan) },
        { "CTRATT", nameof(Resources.Ctratt) },
        { "CTRATT: ELBAS", nameof(Resources.Ctratt_Elbas) },
        { "CTRATT: DNVMS", nameof(Resources.Ctratt_Dnvms) },
        { "CTRATT: DEG", nameof(Resources.Ctratt_Deg) },
        { "CTRATT: VCM", nameof(Resources.Ctratt_Vcm) },
        { "CTRATT: FCM", nameof(Resources.Ctratt_Fcm) },
        { "CTRATT: MDS", nameof(Resources.Ctratt_Mds) },
        { "CTRATT: UUIDL", nameof(Resources.Ctratt_Uuidl) },
        { "CTRATT: SQA", nameof(Resources.Ctratt_Sqa) },
        { "CTRATT: NG", nameof(Resources.Ctratt_Ng) },
        { "CTRATT: TBKAS", nameof(Resources.Ctratt_Tbkas) },
        { "CTRATT: PLM", nameof(Resources.Ctratt_Plm) },
        { "CTRATT: EGS", nameof(Resources.Ctratt_Egs) },
        { "CTRATT: RRLVLS", nameof(Resources.Ctratt_Rrlvls) },
        { "CTRATT: NSETS", nameof(Resources.Ctratt_Nsets) },
        { "CTRATT: NOPSPM", nameof(Resources.Ctratt_Nopspm) },
        { "CTRATT: HIDS", nameof(Resources.Ctratt_Hids) },
        { "RRLS", nameof(Resources.Rrls) },
        { "CNTRLTYPE", nameof(Resources.Cntrltype) },
        { "FGUID", nameof(Resources.Fguid) },
        { "CRDT1", nameof(Resources.Crdt) },
        { "CRDT2", nameof(Resources.Crdt) },
        { "CRDT3", nameof(Resources.Crdt) },
        { "NVMSR", nameof(Resources.Nvmsr) },
        { "NVMSR: NVMEE", nameof(Resources.Nvmsr_Nvmee) },
        { "NVMSR: NVMESD", nameof(Resources.Nvmsr_Nvmesd) },
        { "VWCI", nameof(Resources.Vwci) },
        { "VWCI: VWCRV", nameof(Resources.Vwci_Vwcrv) },
        { "VWCI: VWCR", nameof(Resources.Vwci_Vwcr) },
        { "MEC", nameof(Resources.Mec) },
        { "MEC: PCIEME", nameof(Resources.Mec_Pcieme) },
        { "MEC: SMBUSME", nameof(Resources.Mec_Smbusme) },
        { "OACS", nameof(Resources.Oacs) },
        { "OACS: Command and Feature Lockdown", nameof(Resources.Oacs_CommandAndFeatureLockdown) },
        { "OACS: Get LBA Status", nameof(Resources.Oacs_GetLbaStatus) },
        { "OACS: Doorbell Buffer Config", nameof(Resources.Oacs_DoorbellBufferConfig) },
        { "OACS: Virtualization Management", nameof(Resources.Oacs_VirtualizationManagement) },
        { "OACS: NVMe-MI Send and NVMe-MI Receive", nameof(Resources.Oacs_NvmeMiSendAndNvmeMiReceive) },
        { "OACS: Directives", nameof(Resources.Oacs_Directives) },
        { "OACS: Device Self-test", nameof(Resources.Oacs_DeviceSelfTest) },
        { "OACS: Namespace Management", nameof(Resources.Oacs_NamespaceManagement) },
        {
            "OACS: Firmware Commit and Firmware Image Download",
            nameof(Resources.Oacs_FirmwareCommitAndFirmwareImageDownload)
        },
        { "OACS: Format NVM", nameof(Resources.Oacs_FormatNvm) },
        { "OACS: Security Send and Security Receive", nameof(Resources.Oacs_SecuritySendAndSecurityReceive) },
        { "ACL", nameof(Resources.Acl) },
        { "AERL", nameof(Resources.Aerl) },
        { "FRMW", nameof(Resources.Frmw) },
        { "FRMW: SMUD", nameof(Resources.Frmw_Smud) },
        {
            "FRMW: Firmware activation without a reset",
            nameof(Resources.Frmw_FirmwareActivationWithoutAReset)
        },
        { "FRMW: Number of firmware slots", nameof(Resources.Frmw_NumberOfFirmwareSlots) },
        { "FRMW: First firmware slot is read only", nameof(Resources.Frmw_FirstFirmwareSlotIsReadOnly) },
        { "LPA", nameof(Resources.Lpa) },
        { "LPA: DA4S", nameof(Resources.Lpa_Da4s) },
        { "LPA: LSPS", nameof(Resources.Lpa_Lsps) },
        { "LPA: PELS", nameof(Resources.Lpa_Pels) },
        { "LPA: TELS", nameof(Resources.Lpa_Tels) },
        { "LPA: EDLP", nameof(Resources.Lpa_Edlp) },
        { "LPA: CSEL", nameof(Resources.Lpa_Csel) },
        { "LPA: SMARTS", nameof(Resources.Lpa_Smarts) },
        { "ELPE", nameof(Resources.Elpe) },
        { "NPSS", nameof(Resources.Npss) },
        { "AVSCC", nameof(Resources.Avscc) },
        { "AVSCC: Admin vendor specific commands use the standard format", nameof(Resources.Avscc_AdminVendorSpecificCommandsUseTheStandardFormat) },
        { "APSTA", nameof(Resources.Apsta) },
        {
            "APSTA: Autonomous power state transitions supported",
            nameof(Resources.Apsta_AutonomousPowerStateTransitionsSupported)
        },
        { "WCTEMP", nameof(Resources.Wctemp) },
        { "CCTEMP", nameof(Resources.Cctemp) },
        { "MTFA", nameof(Resources.Mtfa) },
        { "HMPRE", nameof(Resources.Hmpre) },
        { "HMMIN", nameof(Resources.Hmmin) },
        { "TNVMCAP", nameof(Resources.Tnvmcap) },
        { "UNVMCAP", nameof(Resources.Unvmcap) },
        { "RPMBS", nameof(Resources.Rpmbs) },
        { "RPMBS: Access Size", nameof(Resources.Rpmbs_AccessSize) },
        { "RPMBS: Total Size", nameof(Resources.Rpmbs_TotalSize) },
        { "RPMBS: Authentication Method", nameof(Resources.Rpmbs_AuthenticationMethod) },
        { "RPMBS: Number of RPMB Units", nameof(Resources.Rpmbs_NumberOfRpmbUnits) },
        { "EDSTT", nameof(Resources.Edstt) },
        { "DSTO", nameof(Resources.Dsto) },
        {
            "DSTO: Only one device self-test operation at a time",
            nameof(Resources.Dsto_OnlyOneDeviceSelfTestOperationAtATime)
        },
        { "FWUG", nameof(Resources.Fwug) },
        { "KAS", nameof(Resources.Kas) },
        { "HCTMA", nameof(Resources.Hctma) },
        { "HCTMA: Host controlled thermal management supported", nameof(Resources.Hctma_HostControlledThermalManagementSupported) },
        { "MNTMT", nameof(Resources.Mntmt) },
        { "MXTMT", nameof(Resources.Mxtmt) },
        { "SANICAP", nameof(Resources.Sanicap) },
        { "SANICAP: NODMMAS", nameof(Resources.Sanicap_Nodmmas) },
        { "SANICAP: NDI", nameof(Resources.Sanicap_Ndi) },
        { "SANICAP: OWS", nameof(Resources.Sanicap_Ows) },
        { "SANICAP: BES", nameof(Resources.Sanicap_Bes) },
        { "SANICAP: CES", nameof(Resources.Sanicap_Ces) },
        { "HMMINDS", nameof(Resources.Hmminds) },
        { "HMMAXD", nameof(Resources.Hmmaxd) },
        { "NSETIDMAX", nameof(Resources.Nsetidmax) },
        { "ENDGIDMAX", nameof(Resources.Endgidmax) },
        { "ANATT", nameof(Resources.Anatt) },
        { "ANACAP", nameof(Resources.Anacap) },
        {
            "ANACAP: Non-zero ANAGRPID in Namespace Management",
            nameof(Resources.Anacap_NonZeroAnagrpidInNamespaceManagement)
        },
        { "ANACAP: ANAGRPID does not change while attached", nameof(Resources.Anacap_AnagrpidDoesNotChangeWhileAttached) },
        { "ANACAP: ANA Change state", nameof(Resources.Anacap_AnaChangeState) },
        { "ANACAP: ANA Persistent Loss state", nameof(Resources.Anacap_AnaPersistentLossState) },
        { "ANACAP: ANA Inaccessible state", nameof(Resources.Anacap_AnaInaccessibleState) },
        { "ANACAP: ANA Non-Optimized state", nameof(Resources.Anacap_AnaNonOptimizedState) },
        { "ANACAP: ANA Optimized state", nameof(Resources.Anacap_AnaOptimizedState) },
        { "ANAGRPMAX", nameof(Resources.Anagrpmax) },
        { "NANAGRPID", nameof(Resources.Nanagrpid) },
        { "PELS", nameof(Resources.Pels) },
        { "DOMAINID", nameof(Resources.Domainid) },
        { "MEGCAP", nameof(Resources.Megcap) },
        { "SQES", nameof(Resources.Sqes) },
        { "SQES: Maximum Submission Queue Entry Size", nameof(Resources.Sqes_MaximumSubmissionQueueEntrySize) },
        { "SQES: Required Submission Queue Entry Size", nameof(Resources.Sqes_RequiredSubmissionQueueEntrySize) },
        { "CQES", nameof(Resources.Cqes) },
        {
            "CQES: Maximum Completion Queue Entry Size",
            nameof(Resources.Cqes_MaximumCompletionQueueEntrySize)
        },
        {
            "CQES: Required Completion Queue Entry Size",
            nameof(Resources.Cqes_RequiredCompletionQueueEntrySize)
        },
        { "MAXCMD", nameof(Resources.Maxcmd) },
        { "NN", nameof(Resources.Nn) },
        { "ONCS", nameof(Resources.Oncs) },
        { "ONCS: Copy", nameof(Resources.Oncs_Copy) },
        { "ONCS: Verify", nameof(Resources.Oncs_Verify) },
        { "ONCS: Timestamp feature", nameof(Resources.Oncs_TimestampFeature) },
        { "ONCS: Reservations", nameof(Resources.Oncs_Reservations) },
        {
            "ONCS: Save field in Set Features and Select field in Get Features",
            nameof(Resources.Oncs_SaveFieldInSetFeaturesAndSelectFieldInGetFeatures)
        },
        { "ONCS: Write Zeroes", nameof(Resources.Oncs_WriteZeroes) },
        { "ONCS: Dataset Management", nameof(Resources.Oncs_DatasetManagement) },
        { "ONCS: Write Uncorrectable", nameof(Resources.Oncs_WriteUncorrectable) },
        { "ONCS: Compare", nameof(Resources.Oncs_Compare) },
        { "FUSES", nameof(Resources.Fuses) },
        { "FUSES: Compare and Write fused operation", nameof(Resources.Fuses_CompareAndWriteFusedOperation) },
        { "FNA", nameof(Resources.Fna) },
        {
            "FNA: Format NVM with NSID FFFFFFFFh not supported",
            nameof(Resources.Fna_FormatNvmWithNsidFfffffffhNotSupported)
        },
        { "FNA: Cryptographic erase supported", nameof(Resources.Fna_CryptographicEraseSupported) },
        { "FNA: Secure erase applies to all namespaces", nameof(Resources.Fna_SecureEraseAppliesToAllNamespaces) },
        { "FNA: Format applies to all namespaces", nameof(Resources.Fna_FormatAppliesToAllNamespaces) },
        { "VWC", nameof(Resources.Vwc) },
        { "VWC: Flush Behavior", nameof(Resources.Vwc_FlushBehavior) },
        { "VWC: Volatile write cache present", nameof(Resources.Vwc_VolatileWriteCachePresent) },
        { "AWUN", nameof(Resources.Awun) },
        { "AWUPF", nameof(Resources.Awupf) },
        { "ICSVSCC", nameof(Resources.Icsvscc) },
        { "ICSVSCC: Vendor specific I/O commands use the standard format", nameof(Resources.Icsvscc_VendorSpecificIOCommandsUseTheStandardFormat) },
        { "NWPC", nameof(Resources.Nwpc) },
        { "NWPC: Permanent Write Protect", nameof(Resources.Nwpc_PermanentWriteProtect) },
        { "NWPC: Write Protect Until Power Cycle", nameof(Resources.Nwpc_WriteProtectUntilPowerCycle) },
        {
            "NWPC: No Write Protect and Write Protect",
            nameof(Resources.Nwpc_NoWriteProtectAndWriteProtect)
        },
        { "ACWU", nameof(Resources.Acwu) },
        { "OCFS", nameof(Resources.Ocfs) },
        { "OCFS: Copy Format 0", nameof(Resources.Ocfs_CopyFormat0) },
        { "SGLS", nameof(Resources.Sgls) },
        { "SGLS: Transport SGL Data Block", nameof(Resources.Sgls_TransportSglDataBlock) },
        { "SGLS: Address field as offset", nameof(Resources.Sgls_AddressFieldAsOffset) },
        {
            "SGLS: MPTR containing an SGL descriptor",
            nameof(Resources.Sgls_MptrContainingAnSglDescriptor)
        },
        { "SGLS: SGL length larger than the data", nameof(Resources.Sgls_SglLengthLargerThanTheData) },
        {
            "SGLS: Byte aligned contiguous metadata buffer",
            nameof(Resources.Sgls_ByteAlignedContiguousMetadataBuffer)
        },
        { "SGLS: SGL Bit Bucket descriptor", nameof(Resources.Sgls_SglBitBucketDescriptor) },
        { "SGLS: Keyed SGL Data Block descriptor", nameof(Resources.Sgls_KeyedSglDataBlockDescriptor) },
        { "SGLS: SGL support", nameof(Resources.Sgls_SglSupport) },
        { "MNAN", nameof(Resources.Mnan) },
        { "MAXDNA", nameof(Resources.Maxdna) },
        { "MAXCNA", nameof(Resources.Maxcna) },
        { "SUBNQN", nameof(Resources.Subnqn) },
        { "PSD", nameof(Resources.Psd) },
        { "PSD: MP", nameof(Resources.Psd_Mp) },
        { "PSD: MXPS", nameof(Resources.Psd_Mxps) },
        { "PSD: NOPS", nameof(Resources.Psd_Nops) },
        { "PSD: ENLAT", nameof(Resources.Psd_Enlat) },
        { "PSD: EXLAT", nameof(Resources.Psd_Exlat) },
        { "PSD: RRT", nameof(Resources.Psd_Rrt) },
        { "PSD: RRL", nameof(Resources.Psd_Rrl) },
        { "PSD: RWT", nameof(Resources.Psd_Rwt) },
        { "PSD: RWL", nameof(Resources.Psd_Rwl) },
        { "PSD: IDLP", nameof(Resources.Psd_Idlp) },
        { "PSD: IPS", nameof(Resources.Psd_Ips) },
        { "PSD: ACTP", nameof(Resources.Psd_Actp) },
        { "PSD: APW", nameof(Resources.Psd_Apw) },
        { "PSD: APS", nameof(Resources.Psd_Aps) },
        { "Vendor Specific", nameof(Resources.VendorSpecific) },
        { "NSZE", nameof(Resources.Nsze) },
        { "NCAP", nameof(Resources.Ncap) },
        { "NUSE", nameof(Resources.Nuse) },
        { "NSFEAT", nameof(Resources.Nsfeat) },
        { "NSFEAT: OPTPERF", nameof(Resources.Nsfeat_Optperf) },
        { "NSFEAT: UIDREUSE", nameof(Resources.Nsfeat_Uidreuse) },
        { "NSFEAT: DAE", nameof(Resources.Nsfeat_Dae) },
        { "NSFEAT: NSABP", nameof(Resources.Nsfeat_Nsabp) },
        { "NSFEAT: THINP", nameof(Resources.Nsfeat_Thinp) },
        { "NLBAF", nameof(Resources.Nlbaf) },
        { "FLBAS", nameof(Resources.Flbas) },
        { "FLBAS: Format Index, most significant bits", nameof(Resources.Flbas_FormatIndexMostSignificantBits) },
        { "FLBAS: Metadata transferred at the end of the data LBA", nameof(Resources.Flbas_MetadataTransferredAtTheEndOfTheDataLba) },
        { "FLBAS: Format Index, least significant bits", nameof(Resources.Flbas_FormatIndexLeastSignificantBits) },
        { "MC", nameof(Resources.Mc) },
        { "MC: Metadata as a separate buffer", nameof(Resources.Mc_MetadataAsASeparateBuffer) },
        { "MC: Metadata as part of an extended data LBA", nameof(Resources.Mc_MetadataAsPartOfAnExtendedDataLba) },
        { "DPC", nameof(Resources.Dpc) },
        { "DPC: Protection information in the last bytes of metadata", nameof(Resources.Dpc_ProtectionInformationInTheLastBytesOfMetadata) },
        { "DPC: Protection information in the first bytes of metadata", nameof(Resources.Dpc_ProtectionInformationInTheFirstBytesOfMetadata) },
        { "DPC: Protection Information Type 3", nameof(Resources.Dpc_ProtectionInformationType3) },
        { "DPC: Protection Information Type 2", nameof(Resources.Dpc_ProtectionInformationType2) },
        { "DPC: Protection Information Type 1", nameof(Resources.Dpc_ProtectionInformationType1) },
        { "DPS", nameof(Resources.Dps) },
        { "DPS: Protection information in the first bytes of metadata", nameof(Resources.Dps_ProtectionInformationInTheFirstBytesOfMetadata) },
        { "DPS: Protection Information Type", nameof(Resources.Dps_ProtectionInformationType) },
        { "NMIC", nameof(Resources.Nmic) },
        {
            "NMIC: Namespace may be attached to two or more controllers",
            nameof(Resources.Nmic_NamespaceMayBeAttachedToTwoOrMoreControllers)
        },
        { "RESCAP", nameof(Resources.Rescap) },
        { "RESCAP: Ignore Existing Key", nameof(Resources.Rescap_IgnoreExistingKey) },
        { "RESCAP: Exclusive Access - All Registrants", nameof(Resources.Rescap_ExclusiveAccessAllRegistrants) },
        { "RESCAP: Write Exclusive - All Registrants", nameof(Resources.Rescap_WriteExclusiveAllRegistrants) },
        { "RESCAP: Exclusive Access - Registrants Only", nameof(Resources.Rescap_ExclusiveAccessRegistrantsOnly) },
        { "RESCAP: Write Exclusive - Registrants Only", nameof(Resources.Rescap_WriteExclusiveRegistrantsOnly) },
        { "RESCAP: Exclusive Access", nameof(Resources.Rescap_ExclusiveAccess) },
        { "RESCAP: Write Exclusive", nameof(Resources.Rescap_WriteExclusive) },
        { "RESCAP: Persist Through Power Loss", nameof(Resources.Rescap_PersistThroughPowerLoss) },
        { "FPI", nameof(Resources.Fpi) },
        { "FPI: Format progress reported", nameof(Resources.Fpi_FormatProgressReported) },
        { "FPI: Percentage remaining to be formatted", nameof(Resources.Fpi_PercentageRemainingToBeFormatted) },
        { "DLFEAT", nameof(Resources.Dlfeat) },
        {
            "DLFEAT: Guard field set to the CRC of the deallocated data",
            nameof(Resources.Dlfeat_GuardFieldSetToTheCrcOfTheDeallocatedData)
        },
        { "DLFEAT: Write Zeroes may deallocate", nameof(Resources.Dlfeat_WriteZeroesMayDeallocate) },
        { "DLFEAT: Read behavior of deallocated blocks", nameof(Resources.Dlfeat_ReadBehaviorOfDeallocatedBlocks) },
        { "NAWUN", nameof(Resources.Nawun) },
        { "NAWUPF", nameof(Resources.Nawupf) },
        { "NACWU", nameof(Resources.Nacwu) },
        { "NABSN", nameof(Resources.Nabsn) },
        { "NABO", nameof(Resources.Nabo) },
        { "NABSPF", nameof(Resources.Nabspf) },
        { "NOIOB", nameof(Resources.Noiob) },
        { "NVMCAP", nameof(Resources.Nvmcap) },
        { "NPWG", nameof(Resources.Npwg) },
        { "NPWA", nameof(Resources.Npwa) },
        { "NPDG", nameof(Resources.Npdg) },
        { "NPDA", nameof(Resources.Npda) },
        { "NOWS", nameof(Resources.Nows) },
        { "MSSRL", nameof(Resources.Mssrl) },
        { "MCL", nameof(Resources.Mcl) },
        { "MSRC", nameof(Resources.Msrc) },
        { "ANAGRPID", nameof(Resources.Anagrpid) },
        { "NSATTR", nameof(Resources.Nsattr) },
        { "NSATTR: Namespace is write protected", nameof(Resources.Nsattr_NamespaceIsWriteProtected) },
        { "NVMSETID", nameof(Resources.Nvmsetid) },
        { "ENDGID", nameof(Resources.Endgid) },
        { "NGUID", nameof(Resources.Nguid) },
        { "EUI64", nameof(Resources.Eui64) },
        { "LBAF", nameof(Resources.Lbaf) },
        { "LBAF: RP", nameof(Resources.Lbaf_Rp) },
        { "LBAF: LBADS", nameof(Resources.Lbaf_Lbads) },
        { "LBAF: MS", nameof(Resources.Lbaf_Ms) }
    }.AsReadOnly();

    /// <summary>
    /// Takes the key out of the trailing brackets of a descriptor name, e.g. "Multi-Port (MPORTS)" → "MPORTS".
    /// </summary>
    public static string KeyOf(string name)
    {
        // Only a name ending in ')' can carry a bracketed key. Anything else, such as an empty
        // string or "Format NVM", is already a key and passes through; that is how long rows like
        // "OACS: Format NVM" are reached.
        if (!name.EndsWith(')'))
        {
            return name;
        }

        // LastIndexOf takes the final '(' so that earlier brackets stay part of the label: "Foo
        // (bar) (BAZ)" yields "BAZ".
        int openBracket = name.LastIndexOf('(');

        // A trailing ')' with no '(' leaves the name unchanged. Otherwise the range runs from just
        // after the bracket to just before the last character. For "Multi-Port (MPORTS)" the '('
        // sits at index 11, so name[12..^1] is "MPORTS". An empty pair such as "Name ()" gives an
        // empty string, which then matches no row.
        return openBracket < 0 ? name : name[(openBracket + 1)..^1];
    }

    /// <summary>
    /// Gets a description by its descriptor key.
    /// </summary>
    public static string? Get(string key) => Text(__ResourceNames.GetValueOrDefault(key));

    /// <summary>
    /// Gets a description by the descriptor it is for and the descriptor's own name, where
    /// the key is taken from the trailing brackets of the name.
    /// </summary>
    public static string? Get(string parentKey, string name)
        => name == RESERVED_NAME ? Resources.Reserved : Get($"{parentKey}: {KeyOf(name)}");

    /// <summary>
    /// For an unknown key in Get, GetValueOrDefault gives a null name, and this returns null at
    /// once without touching the resource manager. Otherwise ResourceManager.GetString looks up the
    /// entry for Resources.Culture, so that property decides the language, and GetString gives null
    /// when no entry has that name. For example, Get("PSD", "Max Power (MP)") builds "PSD: MP",
    /// finds Psd_Mp and returns that entry's text.
    /// </summary>
    private static string? Text(string? resourceName) => resourceName is null
        ? null
        : Resources.ResourceManager.GetString(resourceName, Resources.Culture);
}
