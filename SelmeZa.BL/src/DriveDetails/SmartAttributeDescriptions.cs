/*
 * Maps SMART attribute names and ids reported by ATA and NVMe drives to localized description
 * texts stored as resource strings. For ATA, Normalize reduces the reported name to lowercase
 * words. It strips punctuation, expands abbreviations, drops unit words and trims plurals, then
 * looks the result up in a table built once from the raw alias table. If that fails,
 * placeholder-style names and then the numeric id decide. NVMe names are matched whole, ignoring
 * case, with a few prefix rules for numbered entries. The tables are filled during type
 * initialization, and the normalized table needs the abbreviation and ignored-word sets to be
 * initialized before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelmeZa.Common.Extensions;
using Strings = SelmeZa.Common.Properties.SmartAttributeDescriptions;

namespace SelmeZa.BL.DriveDetails;

#pragma warning disable IDE0079
#pragma warning disable CS1591
/// <summary>
/// Static lookup tables and two entry points, GetAta and GetNvme, which turn a reported attribute
/// into description text; Normalize is internal and so also reachable from elsewhere in the
/// assembly.
/// </summary>
public static class SmartAttributeDescriptions
{
    /// <summary>
    /// Raw ATA aliases as drives and tools spell them, each mapped to the name of a resource
    /// property. In the shown code this table is read only to build __AtaByNormalizedName, so its
    /// case-insensitive comparer does not affect lookups. Entries use the indexer setter, so a
    /// repeated key, including one that differs only in case, silently replaces the earlier value
    /// rather than throwing. Spellings that differ only in punctuation, case or plural collapse to
    /// one normalized key later.
    /// </summary>
    private static readonly Dictionary<string, string> __AtaByName =
        new( StringComparer.OrdinalIgnoreCase )
        {
            ["Vendor specific"] = nameof( Strings.VendorSpecific ),
            ["Vendor unique"] = nameof( Strings.VendorSpecific ),
            ["Read error rate"] = nameof( Strings.Ata_RawReadErrorRate ),
            ["Raw read error rate"] = nameof( Strings.Ata_RawReadErrorRate ),
            ["Raw read error count"] = nameof( Strings.Ata_RawReadErrorRate ),
            ["Soft read error rate"] = nameof( Strings.Ata_RawReadErrorRate ),
            ["Read soft error rate"] = nameof( Strings.Ata_RawReadErrorRate ),
            ["Soft error rate"] = nameof( Strings.Ata_RawReadErrorRate ),
            ["Throughput performance"] = nameof( Strings.Ata_ThroughputPerformance ),
            ["Spin up time"] = nameof( Strings.Ata_SpinUpTime ),
            ["Number of spin-up times"] = nameof( Strings.Ata_SpinUpCount ),
            ["Start stop count"] = nameof( Strings.Ata_StartStopCount ),
            ["Reallocated sectors count"] = nameof( Strings.Ata_ReallocatedSectors ),
            ["Reallocated sector count"] = nameof( Strings.Ata_ReallocatedSectors ),
            ["Reallocated block count"] = nameof( Strings.Ata_BadBlocks ),
            ["Reallocate NAND block count"] = nameof( Strings.Ata_BadBlocks ),
            ["Retired block count"] = nameof( Strings.Ata_BadBlocks ),
            ["New bad block count"] = nameof( Strings.Ata_BadBlocks ),
            ["Later bad block"] = nameof( Strings.Ata_BadBlocks ),
            ["Later bad block count"] = nameof( Strings.Ata_BadBlocks ),
            ["Read channel margin"] = nameof( Strings.Ata_ReadChannelMargin ),
            ["Seek error rate"] = nameof( Strings.Ata_SeekErrorRate ),
            ["Seek performance"] = nameof( Strings.Ata_SeekPerformance ),
            ["Seek time performance"] = nameof( Strings.Ata_SeekPerformance ),
            ["Off line seek performance"] = nameof( Strings.Ata_OfflineSeekPerformance ),
            ["Offline seek performance"] = nameof( Strings.Ata_OfflineSeekPerformance ),
            ["Power-on time"] = nameof( Strings.Ata_PowerOnTime ),
            ["Power on hours"] = nameof( Strings.Ata_PowerOnTime ),
            ["Power on hours and msec"] = nameof( Strings.Ata_PowerOnTime ),
            ["Spin-up retries"] = nameof( Strings.Ata_SpinRetries ),
            ["Spin retry count"] = nameof( Strings.Ata_SpinRetries ),
            ["Calibration retries"] = nameof( Strings.Ata_CalibrationRetries ),
            ["Calibration retry count"] = nameof( Strings.Ata_CalibrationRetries ),
            ["Power Cycles"] = nameof( Strings.PowerCycles ),
            ["Power cycle count"] = nameof( Strings.PowerCycles ),
            ["Device power cycle count"] = nameof( Strings.PowerCycles ),
            ["Head Health Self Assessment"] = nameof( Strings.Ata_HeadHealth ),
            ["Head health"] = nameof( Strings.Ata_HeadHealth ),
            ["Head health score"] = nameof( Strings.Ata_HeadHealth ),
            ["Helium level"] = nameof( Strings.Ata_HeliumLevel ),
            ["Helium condition lower"] = nameof( Strings.Ata_HeliumLevel ),
            ["Helium condition upper"] = nameof( Strings.Ata_HeliumLevel ),
            ["Average FHC (all heads)"] = nameof( Strings.Ata_FlyHeightAverage ),
            ["Minimum FHC"] = nameof( Strings.Ata_FlyHeightMinimum ),
            ["Maximum FHC"] = nameof( Strings.Ata_FlyHeightMaximum ),
            ["Uncorrectable sectors count when read/write"] = nameof( Strings.Ata_ReportedUncorrectable ),
            ["Uncorrectable sectors during read/write operations"] = nameof( Strings.Ata_ReportedUncorrectable ),
            ["Reported UECC (uncorrectable) errors"] = nameof( Strings.Ata_ReportedUncorrectable ),
            ["Reported Uncorrectable"] = nameof( Strings.Ata_ReportedUncorrectable ),
            ["Reported uncorrect"] = nameof( Strings.Ata_ReportedUncorrectable ),
            ["Reported UE counts"] = nameof( Strings.Ata_ReportedUncorrectable ),
            ["Reported I/O error count"] = nameof( Strings.Ata_ReportedUncorrectable ),
            ["Uncorrectable error count"] = nameof( Strings.Ata_ReportedUncorrectable ),
            ["Uncorrectable ECC count"] = nameof( Strings.Ata_ReportedUncorrectable ),
            ["UECC count"] = nameof( Strings.Ata_ReportedUncorrectable ),
            ["Total unc NAND reads"] = nameof( Strings.Ata_ReportedUncorrectable ),
            ["Number of valid spare blocks"] = nameof( Strings.Ata_SpareBlocks ),
            ["Valid spare block count"] = nameof( Strings.Ata_SpareBlocks ),
            ["Available reserved space"] = nameof( Strings.Ata_SpareBlocks ),
            ["Percent available reserved space"] = nameof( Strings.Ata_SpareBlocks ),
            ["Unused Reserved Block Count (SSD Total)"] = nameof( Strings.Ata_SpareBlocks ),
            ["Unused reserved block count total"] = nameof( Strings.Ata_SpareBlocks ),
            ["Reserved block count"] = nameof( Strings.Ata_SpareBlocks ),
            ["Reserve block count"] = nameof( Strings.Ata_SpareBlocks ),
            ["Spare block count"] = nameof( Strings.Ata_SpareBlocks ),
            ["Spare blocks remaining"] = nameof( Strings.Ata_SpareBlocks ),
            ["Remaining spare blocks"] = nameof( Strings.Ata_SpareBlocks ),
            ["Spare blocks available"] = nameof( Strings.Ata_SpareBlocks ),
            ["Initial spare blocks"] = nameof( Strings.Ata_SpareBlocks ),
            ["Spares remaining percent"] = nameof( Strings.Ata_SpareBlocks ),
            ["Spare block count left"] = nameof( Strings.Ata_SpareBlocks ),
            ["Unused reserve NAND block"] = nameof( Strings.Ata_SpareBlocks ),
            ["Number of initial invalid blocks"] = nameof( Strings.Ata_InitialBadBlocks ),
            ["Initial bad block count"] = nameof( Strings.Ata_InitialBadBlocks ),
            ["Factory bad block count"] = nameof( Strings.Ata_InitialBadBlocks ),
            ["Total erase count"] = nameof( Strings.Ata_EraseCountTotal ),
            ["Total write/erase count"] = nameof( Strings.Ata_EraseCountTotal ),
            ["Erase count"] = nameof( Strings.Ata_EraseCountTotal ),
            ["Block erase count"] = nameof( Strings.Ata_EraseCountTotal ),
            ["Flash GB erased"] = nameof( Strings.Ata_EraseCountTotal ),
            ["Gigabytes erased"] = nameof( Strings.Ata_EraseCountTotal ),
            ["Total blocks erased"] = nameof( Strings.Ata_EraseCountTotal ),
            ["Maximum erase count"] = nameof( Strings.Ata_EraseCountMaximum ),
            ["Minimum erase count"] = nameof( Strings.Ata_EraseCountMinimum ),
            ["Minimum write/erase count"] = nameof( Strings.Ata_EraseCountMinimum ),
            ["Minimum PE cycles"] = nameof( Strings.Ata_EraseCountMinimum ),
            ["Minimum PE cycles TLC"] = nameof( Strings.Ata_EraseCountMinimum ),
            ["Minimum SLC erase count"] = nameof( Strings.Ata_EraseCountMinimum ),
            ["Maximum PE cycles TLC"] = nameof( Strings.Ata_EraseCountMaximum ),
            ["Maximum SLC erase count"] = nameof( Strings.Ata_EraseCountMaximum ),
            ["Total SLC erase count"] = nameof( Strings.Ata_EraseCountTotal ),
            ["Average SLC erase count"] = nameof( Strings.Ata_EraseCountAverage ),
            ["Average erase count"] = nameof( Strings.Ata_EraseCountAverage ),
            ["Average block-erase count"] = nameof( Strings.Ata_EraseCountAverage ),
            ["Average write/erase count"] = nameof( Strings.Ata_EraseCountAverage ),
            ["Average program/erase count"] = nameof( Strings.Ata_EraseCountAverage ),
            ["Max erase count of spec"] = nameof( Strings.Ata_EraseCountRated ),
            ["Max rated PE count"] = nameof( Strings.Ata_EraseCountRated ),
            ["Wear range delta"] = nameof( Strings.Ata_WearRange ),
            ["SSD protect mode"] = nameof( Strings.Ata_ProtectMode ),
            ["SSD write protect mode"] = nameof( Strings.Ata_ProtectMode ),
            ["Minimum bad block/die"] = nameof( Strings.Ata_BadBlocksPerDieMinimum ),
            ["Maximum bad blocks per die"] = nameof( Strings.Ata_BadBlocksPerDieMaximum ),
            ["SATA PHY error count"] = nameof( Strings.Ata_CrcErrors ),
            ["SATA PHY error"] = nameof( Strings.Ata_CrcErrors ),
            ["Remain life"] = nameof( Strings.Ata_LifeLeft ),
            ["Remaining life"] = nameof( Strings.Ata_LifeLeft ),
            ["SSD life left"] = nameof( Strings.Ata_LifeLeft ),
            ["Lifetime left"] = nameof( Strings.Ata_LifeLeft ),
            ["Lifetime remaining"] = nameof( Strings.Ata_LifeLeft ),
            ["Drive life remaining"] = nameof( Strings.Ata_LifeLeft ),
            ["Remaining lifetime percent"] = nameof( Strings.Ata_LifeLeft ),
            ["Percent lifetime remain"] = nameof( Strings.Ata_LifeLeft ),
            ["Percent life remaining"] = nameof( Strings.Ata_LifeLeft ),
            ["Percent rated life remain"] = nameof( Strings.Ata_LifeLeft ),
            ["Percent rated life used"] = nameof( Strings.Ata_LifeUsed ),
            ["Percent lifetime used"] = nameof( Strings.Ata_LifeUsed ),
            ["Bad block count"] = nameof( Strings.Ata_BadBlocks ),
            ["Total bad block"] = nameof( Strings.Ata_BadBlocks ),
            ["Total bad block count"] = nameof( Strings.Ata_BadBlocks ),
            ["Grown bad block"] = nameof( Strings.Ata_BadBlocks ),
            ["Grown bad block count"] = nameof( Strings.Ata_BadBlocks ),
            ["Grown failing block count"] = nameof( Strings.Ata_BadBlocks ),
            ["Runtime bad block"] = nameof( Strings.Ata_BadBlocks ),
            ["Runtime bad count"] = nameof( Strings.Ata_BadBlocks ),
            ["Runtime invalid block count"] = nameof( Strings.Ata_BadBlocks ),
            ["Bad cluster table count"] = nameof( Strings.Ata_BadBlocks ),
            ["Added bad flash block count"] = nameof( Strings.Ata_BadBlocks ),
            ["Bad cluster count"] = nameof( Strings.Ata_BadBlocks ),
            ["Total bad sectors count"] = nameof( Strings.Ata_ReallocatedSectors ),
            ["Program fail count"] = nameof( Strings.Ata_ProgramFails ),
            ["Program fail count chip"] = nameof( Strings.Ata_ProgramFails ),
            ["Program fail count total"] = nameof( Strings.Ata_ProgramFails ),
            ["Program fail count in worst die"] = nameof( Strings.Ata_ProgramFails ),
            ["Erase fail count"] = nameof( Strings.Ata_EraseFails ),
            ["Erase fail count chip"] = nameof( Strings.Ata_EraseFails ),
            ["Erase fail count total"] = nameof( Strings.Ata_EraseFails ),
            ["Erase fail count in worst die"] = nameof( Strings.Ata_EraseFails ),
            ["Block erase failure"] = nameof( Strings.Ata_EraseFails ),
            ["Unexpected power loss count"] = nameof( Strings.Ata_UnexpectedPowerLoss ),
            ["Unexpected power loss"] = nameof( Strings.Ata_UnexpectedPowerLoss ),
            ["Unexpected power cycle"] = nameof( Strings.Ata_UnexpectedPowerLoss ),
            ["Power cycle count unplanned"] = nameof( Strings.Ata_UnexpectedPowerLoss ),
            ["Unsafe shutdown count"] = nameof( Strings.Ata_UnexpectedPowerLoss ),
            ["Unclean shutdown count"] = nameof( Strings.Ata_UnexpectedPowerLoss ),
            ["Unstable power count"] = nameof( Strings.Ata_UnexpectedPowerLoss ),
            ["Wear leveling count"] = nameof( Strings.Ata_WearLeveling ),
            ["Media wearout indicator"] = nameof( Strings.Ata_WearLeveling ),
            ["Used reserved block count"] = nameof( Strings.Ata_UsedReservedBlocks ),
            ["Used reserved block count total"] = nameof( Strings.Ata_UsedReservedBlocks ),
            ["Used reserved block count chip"] = nameof( Strings.Ata_UsedReservedBlocks ),
            ["Used Reserved Block Count worst Die"] = nameof( Strings.Ata_UsedReservedBlocks ),
            ["Used reserved block count worst"] = nameof( Strings.Ata_UsedReservedBlocks ),
            ["SATA interface downshift"] = nameof( Strings.Ata_InterfaceDownshift ),
            ["SATA downshift count"] = nameof( Strings.Ata_InterfaceDownshift ),
            ["SATA int downshift count"] = nameof( Strings.Ata_InterfaceDownshift ),
            ["End to End Error"] = nameof( Strings.Ata_EndToEndErrors ),
            ["End-to-End error count"] = nameof( Strings.Ata_EndToEndErrors ),
            ["End to end error detect"] = nameof( Strings.Ata_EndToEndErrors ),
            ["End-to-End error detection count"] = nameof( Strings.Ata_EndToEndErrors ),
            ["Command Time Out"] = nameof( Strings.Ata_CommandTimeout ),
            ["Command timeout"] = nameof( Strings.Ata_CommandTimeout ),
            ["High Fly Writes"] = nameof( Strings.Ata_HighFlyWrites ),
            ["Airflow Temperature"] = nameof( Strings.Ata_Temperature ),
            ["HDA Temperature"] = nameof( Strings.Ata_Temperature ),
            ["HDD temperature"] = nameof( Strings.Ata_Temperature ),
            ["Temperature"] = nameof( Strings.Ata_Temperature ),
            ["Temperature case"] = nameof( Strings.Ata_Temperature ),
            ["Case temperature"] = nameof( Strings.Ata_Temperature ),
            ["Drive temperature"] = nameof( Strings.Ata_Temperature ),
            ["Device temperature"] = nameof( Strings.Ata_Temperature ),
            ["Temperature internal"] = nameof( Strings.Ata_Temperature ),
            ["Controller temperature"] = nameof( Strings.Ata_Temperature ),
            ["G-Sensor trigger rate"] = nameof( Strings.Ata_Shock ),
            ["G-Sensor shock counter"] = nameof( Strings.Ata_Shock ),
            ["G-Sense error rate"] = nameof( Strings.Ata_Shock ),
            ["Shock during Write"] = nameof( Strings.Ata_Shock ),
            ["Free fall event"] = nameof( Strings.Ata_FreeFall ),
            ["Free fall sensor"] = nameof( Strings.Ata_FreeFall ),
            ["Power-off retract count"] = nameof( Strings.Ata_PowerOffRetract ),
            ["Load/unload cycle count"] = nameof( Strings.Ata_LoadCycles ),
            ["Load cycle count"] = nameof( Strings.Ata_LoadCycles ),
            ["Load retry count"] = nameof( Strings.Ata_LoadRetries ),
            ["Load friction"] = nameof( Strings.Ata_LoadFriction ),
            ["Load-in time"] = nameof( Strings.Ata_LoadedHours ),
            ["Loaded hours"] = nameof( Strings.Ata_LoadedHours ),
            ["Hardware ECC recovered"] = nameof( Strings.Ata_HardwareEccRecovered ),
            ["Cumulativ corrected ECC"] = nameof( Strings.Ata_HardwareEccRecovered ),
            ["Soft ECC Corrections"] = nameof( Strings.Ata_SoftEccCorrections ),
            ["Soft ECC correction"] = nameof( Strings.Ata_SoftEccCorrections ),
            ["Reallocate event count"] = nameof( Strings.Ata_ReallocationEvents ),
            ["Reallocation event count"] = nameof( Strings.Ata_ReallocationEvents ),
            ["Reallocated event count"] = nameof( Strings.Ata_ReallocationEvents ),
            ["Current pending sectors"] = nameof( Strings.Ata_PendingSectors ),
            ["Current pending sector count"] = nameof( Strings.Ata_PendingSectors ),
            ["Current pending sector"] = nameof( Strings.Ata_PendingSectors ),
            ["Pending sector count"] = nameof( Strings.Ata_PendingSectors ),
            ["Offline scan UNC sectors"] = nameof( Strings.Ata_OfflineUncorrectable ),
            ["Offline uncorrectable"] = nameof( Strings.Ata_OfflineUncorrectable ),
            ["Uncorrectable sector count"] = nameof( Strings.Ata_OfflineUncorrectable ),
            ["Ultra ATA CRC Error Rate"] = nameof( Strings.Ata_CrcErrors ),
            ["CRC error count"] = nameof( Strings.Ata_CrcErrors ),
            ["SATA CRC error count"] = nameof( Strings.Ata_CrcErrors ),
            ["SATA CRC error"] = nameof( Strings.Ata_CrcErrors ),
            ["UDMA CRC error count"] = nameof( Strings.Ata_CrcErrors ),
            ["Number of CRC Error"] = nameof( Strings.Ata_CrcErrors ),
            ["Write error rate at preamp"] = nameof( Strings.Ata_WriteErrorRate ),
            ["Write error rate"] = nameof( Strings.Ata_WriteErrorRate ),
            ["Multi zone error rate"] = nameof( Strings.Ata_WriteErrorRate ),
            ["Off Track Read Errors"] = nameof( Strings.Ata_OffTrackReadErrors ),
            ["DAM Read Errors"] = nameof( Strings.Ata_DataAddressMarkErrors ),
            ["Data address mark errors"] = nameof( Strings.Ata_DataAddressMarkErrors ),
            ["ECC Read Errors"] = nameof( Strings.Ata_EccReadErrors ),
            ["Thermal Aspirates"] = nameof( Strings.Ata_ThermalAsperity ),
            ["Thermal asperity rate"] = nameof( Strings.Ata_ThermalAsperity ),
            ["Flying height"] = nameof( Strings.Ata_FlyHeight ),
            ["Fly height measurement"] = nameof( Strings.Ata_FlyHeight ),
            ["High Current Spin-Up"] = nameof( Strings.Ata_HighCurrentSpinUp ),
            ["Spin high current"] = nameof( Strings.Ata_HighCurrentSpinUp ),
            ["Spin Buzz"] = nameof( Strings.Ata_SpinBuzz ),
            ["Vibration during Write"] = nameof( Strings.Ata_VibrationDuringWrite ),
            ["Vibration during Read"] = nameof( Strings.Ata_VibrationDuringRead ),
            ["Disk shift"] = nameof( Strings.Ata_DiskShift ),
            ["Torque amplification"] = nameof( Strings.Ata_TorqueAmplification ),
            ["Torq-amp count"] = nameof( Strings.Ata_TorqueAmplification ),
            ["Timed workload timer"] = nameof( Strings.Ata_WorkloadTimer ),
            ["Workload minutes"] = nameof( Strings.Ata_WorkloadTimer ),
            ["Workld media wear indic"] = nameof( Strings.Ata_WorkloadMediaWear ),
            ["Workld host reads percent"] = nameof( Strings.Ata_WorkloadHostReads ),
            ["GMR head amplitude"] = nameof( Strings.Ata_HeadAmplitude ),
            ["Head amplitude"] = nameof( Strings.Ata_HeadAmplitude ),
            ["Head flying hours"] = nameof( Strings.Ata_HeadFlyingHours ),
            ["Total LBAs written"] = nameof( Strings.Ata_HostWrites ),
            ["Host write"] = nameof( Strings.Ata_HostWrites ),
            ["Total writes"] = nameof( Strings.Ata_HostWrites ),
            ["Lifetime writes"] = nameof( Strings.Ata_HostWrites ),
            ["Lifetime writes from host in GiB"] = nameof( Strings.Ata_HostWrites ),
            ["Cumulative host sectors written"] = nameof( Strings.Ata_HostWrites ),
            ["Host program NAND pages count"] = nameof( Strings.Ata_HostWrites ),
            ["Host program page count"] = nameof( Strings.Ata_HostWrites ),
            ["Total LBAs read"] = nameof( Strings.Ata_HostReads ),
            ["Host read"] = nameof( Strings.Ata_HostReads ),
            ["Total reads"] = nameof( Strings.Ata_HostReads ),
            ["Lifetime reads"] = nameof( Strings.Ata_HostReads ),
            ["Lifetime reads from host in GiB"] = nameof( Strings.Ata_HostReads ),
            ["Lifetime writes to flash"] = nameof( Strings.Ata_FlashWrites ),
            ["Lifetime writes to flash in GiB"] = nameof( Strings.Ata_FlashWrites ),
            ["Flash write sector count"] = nameof( Strings.Ata_FlashWrites ),
            ["Flash writes"] = nameof( Strings.Ata_FlashWrites ),
            ["NAND writes"] = nameof( Strings.Ata_FlashWrites ),
            ["Total NAND writes"] = nameof( Strings.Ata_FlashWrites ),
            ["Total NAND program count"] = nameof( Strings.Ata_FlashWrites ),
            ["SLC writes"] = nameof( Strings.Ata_FlashWrites ),
            ["TLC writes"] = nameof( Strings.Ata_FlashWrites ),
            ["Lifetime NAND writes"] = nameof( Strings.Ata_FlashWrites ),
            ["FTL program NAND pages count"] = nameof( Strings.Ata_FtlWrites ),
            ["FTL program page count"] = nameof( Strings.Ata_FtlWrites ),
            ["Bckgnd program page count"] = nameof( Strings.Ata_FtlWrites ),
            ["Lifetime write amplification factor"] = nameof( Strings.Ata_WriteAmplification ),
            ["Write amplification factor"] = nameof( Strings.Ata_WriteAmplification ),
            ["Lifetime write ampfctr"] = nameof( Strings.Ata_WriteAmplification ),
            ["Write ampfctr"] = nameof( Strings.Ata_WriteAmplification ),
            ["Write ampflication"] = nameof( Strings.Ata_WriteAmplification ),
            ["Non4k aligned access"] = nameof( Strings.Ata_MisalignedWrites ),
            ["Lifetime NAND read retries"] = nameof( Strings.Ata_ReadRetries ),
            ["Read retry count"] = nameof( Strings.Ata_ReadRetries ),
            ["Read error retry rate"] = nameof( Strings.Ata_ReadRetries ),
            ["Bit error count"] = nameof( Strings.Ata_BitErrors ),
            ["Power fail backup health"] = nameof( Strings.Ata_PowerFailBackup ),
            ["Power loss cap test"] = nameof( Strings.Ata_PowerFailBackup ),
            ["PwrLoss protectionfail"] = nameof( Strings.Ata_PowerFailBackup ),
            ["Supercap health"] = nameof( Strings.Ata_PowerFailBackup ),
            ["Capacitor health"] = nameof( Strings.Ata_PowerFailBackup ),
            ["Power recovery count"] = nameof( Strings.Ata_UnexpectedPowerLoss ),
            ["Thermal throttle status"] = nameof( Strings.Ata_ThermalThrottle ),
            ["Thermal throttle"] = nameof( Strings.Ata_ThermalThrottle ),
            ["Temperature throttle status"] = nameof( Strings.Ata_ThermalThrottle ),
        };

    /// <summary>
    /// Starts of raw names that mark an attribute as unnamed or vendor-internal. GetAta compares
    /// them case-insensitively against the left-trimmed raw name, not the normalized one, so spaces
    /// must match the device text. "Unkn " needs a real space after it, so "Unkn_Attribute" matches
    /// none of these.
    /// </summary>
    private static readonly string[] __UnknownNamePrefixes =
    [
        "Unknown",
        "Unkn ",
        "Not In Use",
        "Not Supported",
        "Proprietary",
        "Reserved Attribute",
        "Intel Internal",
        "SandForce Internal",
        "Indilinx Internal",
    ];

    /// <summary>
    /// Fallback by attribute number, used when the name is absent, unmatched and not a placeholder.
    /// Numbers not listed, such as 6 or 14, yield the vendor-specific text. Several ids share a
    /// resource: 190 and 194 both give the temperature text, and 177 and 233 both give wear
    /// leveling.
    /// </summary>
    private static readonly Dictionary<byte, string> __AtaById =
        new()
        {
            [1] = nameof( Strings.Ata_RawReadErrorRate ),
            [2] = nameof( Strings.Ata_ThroughputPerformance ),
            [3] = nameof( Strings.Ata_SpinUpTime ),
            [4] = nameof( Strings.Ata_StartStopCount ),
            [5] = nameof( Strings.Ata_ReallocatedSectors ),
            [7] = nameof( Strings.Ata_SeekErrorRate ),
            [8] = nameof( Strings.Ata_SeekPerformance ),
            [9] = nameof( Strings.Ata_PowerOnTime ),
            [10] = nameof( Strings.Ata_SpinRetries ),
            [11] = nameof( Strings.Ata_CalibrationRetries ),
            [12] = nameof( Strings.PowerCycles ),
            [13] = nameof( Strings.Ata_RawReadErrorRate ),
            [22] = nameof( Strings.Ata_HeliumLevel ),
            [171] = nameof( Strings.Ata_ProgramFails ),
            [172] = nameof( Strings.Ata_EraseFails ),
            [174] = nameof( Strings.Ata_UnexpectedPowerLoss ),
            [177] = nameof( Strings.Ata_WearLeveling ),
            [183] = nameof( Strings.Ata_InterfaceDownshift ),
            [184] = nameof( Strings.Ata_EndToEndErrors ),
            [187] = nameof( Strings.Ata_ReportedUncorrectable ),
            [188] = nameof( Strings.Ata_CommandTimeout ),
            [189] = nameof( Strings.Ata_HighFlyWrites ),
            [190] = nameof( Strings.Ata_Temperature ),
            [191] = nameof( Strings.Ata_Shock ),
            [192] = nameof( Strings.Ata_PowerOffRetract ),
            [193] = nameof( Strings.Ata_LoadCycles ),
            [194] = nameof( Strings.Ata_Temperature ),
            [195] = nameof( Strings.Ata_HardwareEccRecovered ),
            [196] = nameof( Strings.Ata_ReallocationEvents ),
            [197] = nameof( Strings.Ata_PendingSectors ),
            [198] = nameof( Strings.Ata_OfflineUncorrectable ),
            [199] = nameof( Strings.Ata_CrcErrors ),
            [200] = nameof( Strings.Ata_WriteErrorRate ),
            [220] = nameof( Strings.Ata_DiskShift ),
            [222] = nameof( Strings.Ata_LoadedHours ),
            [223] = nameof( Strings.Ata_LoadRetries ),
            [231] = nameof( Strings.Ata_LifeLeft ),
            [233] = nameof( Strings.Ata_WearLeveling ),
            [240] = nameof( Strings.Ata_HeadFlyingHours ),
            [241] = nameof( Strings.Ata_HostWrites ),
            [242] = nameof( Strings.Ata_HostReads ),
        };

    /// <summary>
    /// Applied per token after lowercasing and splitting but before the ignored-word filter and
    /// Singular. Keys must therefore be lowercase and in the raw, possibly plural form, which is
    /// why both "err" and "errs" appear. Expanded values then pass through the ignored-word check
    /// and Singular like any other word. Example: "Avg_Erase_Ct" becomes "average erase count", the
    /// same key as the alias "Average erase count".
    /// </summary>
    private static readonly Dictionary<string, string> __Abbreviations =
        new( StringComparer.Ordinal )
        {
            ["ct"] = "count",
            ["cnt"] = "count",
            ["err"] = "error",
            ["errs"] = "error",
            ["blk"] = "block",
            ["rsvd"] = "reserved",
            ["rsrvd"] = "reserved",
            ["resrvd"] = "reserved",
            ["reservd"] = "reserved",
            ["avg"] = "average",
            ["avail"] = "available",
            ["ave"] = "average",
            ["max"] = "maximum",
            ["min"] = "minimum",
            ["perc"] = "percent",
            ["pct"] = "percent",
            ["pwr"] = "power",
            ["unexpect"] = "unexpected",
            ["iface"] = "interface",
            ["interfac"] = "interface",
            ["tot"] = "total",
            ["rd"] = "read",
            ["rds"] = "read",
            ["wts"] = "write",
            ["hst"] = "host",
            ["frm"] = "from",
            ["flsh"] = "flash",
            ["performnce"] = "performance",
            ["temp"] = "temperature",
        };

    /// <summary>
    /// Tokens dropped after abbreviation expansion, mostly units and a connective. "Lifetime writes
    /// from host in GiB" loses "in" and "gib" and normalizes to "lifetime write from host".
    /// Matching is ordinal against already-lowercased tokens, so entries must be lowercase, and
    /// "32mib" only drops a token spelled exactly that way.
    /// </summary>
    private static readonly HashSet<string> __IgnoredWords =
        new HashSet<string>( StringComparer.Ordinal )
        {
            "in",
            "gib",
            "gb",
            "mib",
            "32mib",
            "1gib",
            "cel",
            "celsius",
        };

    /// <summary>
    /// Built during type initialization by normalizing every alias in __AtaByName. Static fields
    /// initialize in textual order, so this declaration must stay below __Abbreviations and
    /// __IgnoredWords, which Normalize reads; otherwise they would still be null here. Aliases that
    /// normalize alike are grouped, their resource names deduplicated, and Single demands exactly
    /// one remains. For example, "Reallocated sectors count" and "Reallocated sector count" both
    /// become "reallocated sector count" and share Ata_ReallocatedSectors. Two colliding aliases
    /// that point to different resources make Single throw and fail the whole type. The default
    /// ordinal comparer suffices because normalized keys are lowercase.
    /// </summary>
    private static readonly Dictionary<string, string> __AtaByNormalizedName =
        __AtaByName
            .GroupBy( it => Normalize( it.Key ) )
            .ToDictionary( it => it.Key, it => it
                .Select( entry => entry.Value )
                .Distinct()
                .Single() );

    /// <summary>
    /// NVMe health log field names, matched as whole strings ignoring case but without Normalize.
    /// Underscores or extra spaces in a reported name miss this table and fall through to the
    /// prefix checks in GetNvme or to null.
    /// </summary>
    private static readonly Dictionary<string, string> __NvmeByName =
        new( StringComparer.OrdinalIgnoreCase )
        {
            ["Critical Warning"] = nameof( Strings.Nvme_CriticalWarning ),
            ["Composite Temperature"] = nameof( Strings.Nvme_CompositeTemperature ),
            ["Available Spare"] = nameof( Strings.Nvme_AvailableSpare ),
            ["Available Spare Threshold"] = nameof( Strings.Nvme_AvailableSpareThreshold ),
            ["Percentage Used"] = nameof( Strings.Nvme_PercentageUsed ),
            ["Data Units Read"] = nameof( Strings.Nvme_DataUnitsRead ),
            ["Data Units Written"] = nameof( Strings.Nvme_DataUnitsWritten ),
            ["Host Read Commands"] = nameof( Strings.Nvme_HostReadCommands ),
            ["Host Write Commands"] = nameof( Strings.Nvme_HostWriteCommands ),
            ["Controller Busy Time"] = nameof( Strings.Nvme_ControllerBusyTime ),
            ["Power Cycles"] = nameof( Strings.PowerCycles ),
            ["Power On Hours"] = nameof( Strings.Nvme_PowerOnHours ),
            ["Unsafe Shutdowns"] = nameof( Strings.Nvme_UnsafeShutdowns ),
            ["Media and Data Integrity Errors"] = nameof( Strings.Nvme_MediaAndDataIntegrityErrors ),
            ["Number of Error Information Log Entries"] = nameof( Strings.Nvme_NumberOfErrorInformationLogEntries ),
            ["Warning Composite Temperature Time"] = nameof( Strings.Nvme_WarningCompositeTemperatureTime ),
            ["Critical Composite Temperature Time"] = nameof( Strings.Nvme_CriticalCompositeTemperatureTime ),
        };

    /// <summary>
    /// Gets the description for the ATA SMART attribute <paramref name="id"/>
    /// with the reported attribute name <paramref name="name"/>.
    /// </summary>
    /// <param name="id">
    /// Attribute id.
    /// </param>
    /// <param name="name">
    /// The attribute name reported by the device, or <c>null</c>
    /// </param>
    /// <returns>The description if any</returns>
    public static string GetAta(
        byte id, string? name )
    {
        // When HasText accepts the name, the name is tried before the id, so a recognized name
        // wins even if its id would map elsewhere. A name that fails this test goes straight to
        // the id table.
        if ( name.HasText() )
        {
            // Example: "Temperature_Celsius" lowercases and splits into temperature and celsius.
            // Normalize drops "celsius" and finds the "temperature" key, which maps to
            // Ata_Temperature.
            if ( __AtaByNormalizedName.TryGetValue( Normalize( name ), out var key ) )
            {
                // Resolves the stored resource property name to its localized text through Text.
                return Text( key );
            }

            // Placeholder names are checked only after normalization misses, and a match stops the
            // id fallback: "Unknown_Attribute" on id 5 yields the vendor-specific text, not the
            // reallocated-sectors text. Only leading whitespace is ignored, and the lambda trims
            // the name again for each prefix.
            if ( __UnknownNamePrefixes.Any( it => name.TrimStart().StartsWith( it, StringComparison.OrdinalIgnoreCase ) ) )
            {
                // Uses the resource property directly, the same text the "Vendor specific" aliases
                // resolve to.
                return Strings.VendorSpecific;
            }
        }

        // Reached when the name is missing, lacks text, or is neither known nor a placeholder. The
        // id then decides, and an unlisted id yields the vendor-specific text rather than null.
        return !__AtaById.TryGetValue( id, out var text )
            ? Strings.VendorSpecific
            : Text( text );
    }

    // Compare names by content, ignoring punctuation and common spelling variants.
    internal static string Normalize( string name )
    {
        // Each character that is not an ASCII letter or digit becomes a space, including
        // underscores, hyphens, slashes and non-ASCII letters. Empty pieces are dropped, so a run
        // of punctuation acts as one separator. Tokens are then expanded, filtered and
        // singularized in that order. Example: "Reallocated_Sector_Ct" gives reallocated, sector,
        // ct; ct expands to count, yielding "reallocated sector count". "Power-Off Retract Count"
        // gives "power off retract count", matching the alias "Power-off retract count".
        var words = new string( name
                .ToLowerInvariant()
                .Select(
                    it => char.IsAsciiLetterOrDigit( it ) ? it : ' ' )
                .ToArray() )
            .Split( ' ', StringSplitOptions.RemoveEmptyEntries )
            .Select( it => __Abbreviations.GetValueOrDefault( it, it ) )
            .Where( it => !__IgnoredWords.Contains( it ) )
            .Select( Singular );

        // Tokens are joined with single spaces, the key form stored in __AtaByNormalizedName. A
        // name made only of punctuation or ignored words yields an empty string.
        return string.Join( ' ', words );
    }

    /// <summary>
    /// Looks up a resource string by its property name. The tables hold these names via nameof, so
    /// renaming a resource property breaks the build rather than a lookup.
    /// </summary>
    private static string? Text(
        string key )
    {
        // Strings.Culture selects the language, and a null culture makes ResourceManager use the
        // current UI culture. A name absent from the resources gives null.
        return Strings.ResourceManager.GetString(
            key,
            Strings.Culture );
    }

    /// <summary>
    /// Strips one trailing 's' so plural and singular spellings normalize alike.
    /// </summary>
    private static string Singular( string word )
    {
        // Words of three letters or fewer keep their 's', as do words ending in "ss": "errors"
        // becomes "error" and "hours" becomes "hour", while "gas" and "loss" stay unchanged. The
        // same rule runs on the table aliases and on device names, so whatever stem it produces
        // still matches on both sides.
        return word.Length > 3
            && word.EndsWith( 's' )
            && !word.EndsWith( "ss", StringComparison.Ordinal )
                ? word[..^1]
                : word;
    }

    /// <summary>
    /// Gets the description for
    /// the NVMe SMART <paramref name="name"/>.
    /// </summary>
    /// <param name="name">
    /// The attribute name reported by the device, or <c>null</c>
    /// </param>
    /// <returns>The description if any.</returns>
    public static string? GetNvme(
        string? name )
    {
        // There is no id fallback here, so a name without text gives null rather than
        // vendor-specific text.
        if ( !name.HasText() )
        {
            return null;
        }

        // Exact, case-insensitive match against the standard field names: "power on hours" matches
        // "Power On Hours", but "Power_On_Hours" does not.
        if ( __NvmeByName.TryGetValue( name, out var key ) )
        {
            return Text( key );
        }

        // Numbered sensor entries such as "Temperature Sensor 1" and higher indexes share one
        // description. The test ignores case and whatever follows the prefix.
        if ( name.StartsWith(
            "Temperature Sensor",
            StringComparison.OrdinalIgnoreCase ) )
        {
            // Same text for every sensor index, so the number is not reflected in the description.
            return Strings.Nvme_TemperatureSensor;
        }

        // Any name starting with this text, whatever index or suffix follows, maps to the
        // transitions description.
        if ( name.StartsWith(
            "Thermal Management Temperature",
            StringComparison.OrdinalIgnoreCase ) )
        {
            return Strings.Nvme_ThermalManagementTransitions;
        }

        // Names starting with this text map to the time description. The three prefixes begin with
        // different words, so their order does not change which one matches.
        if ( name.StartsWith(
            "Total Time For Thermal Management",
            StringComparison.OrdinalIgnoreCase ) )
        {
            return Strings.Nvme_ThermalManagementTime;
        }

        // Any other name gives null, so callers must handle a missing NVMe description.
        return null;
    }
}
#pragma warning restore CS1591
#pragma warning restore IDE0079
