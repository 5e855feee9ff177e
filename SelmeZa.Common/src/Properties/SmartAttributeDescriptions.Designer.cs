namespace SelmeZa.Common.Properties
{
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
[System.Diagnostics.DebuggerNonUserCodeAttribute()]
[System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
public class SmartAttributeDescriptions {

    private static System.Resources.ResourceManager resourceMan;

    private static System.Globalization.CultureInfo resourceCulture;

    [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal SmartAttributeDescriptions() {
    }

    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static global::System.Resources.ResourceManager ResourceManager {
        get {
            if ((resourceMan == null)) {
                resourceMan = new System.Resources.ResourceManager("SelmeZa.Common.Properties.SmartAttributeDescriptions", typeof(SmartAttributeDescriptions).Assembly);
            }
            return resourceMan;
        }
    }

    /// <summary>
    ///   Overrides the current thread's CurrentUICulture property for all
    ///   resource lookups using this strongly typed resource class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static global::System.Globalization.CultureInfo Culture {
        get {
            return resourceCulture;
        }
        set {
            resourceCulture = value;
        }
    }

    public static string Ata_BadBlocks {
        get {
            return ResourceManager.GetString("Ata_BadBlocks", resourceCulture);
        }
    }

    public static string Ata_BadBlocksPerDieMaximum {
        get {
            return ResourceManager.GetString("Ata_BadBlocksPerDieMaximum", resourceCulture);
        }
    }

    public static string Ata_BadBlocksPerDieMinimum {
        get {
            return ResourceManager.GetString("Ata_BadBlocksPerDieMinimum", resourceCulture);
        }
    }

    public static string Ata_BitErrors {
        get {
            return ResourceManager.GetString("Ata_BitErrors", resourceCulture);
        }
    }

    public static string Ata_CalibrationRetries {
        get {
            return ResourceManager.GetString("Ata_CalibrationRetries", resourceCulture);
        }
    }

    public static string Ata_CommandTimeout {
        get {
            return ResourceManager.GetString("Ata_CommandTimeout", resourceCulture);
        }
    }


    public static string Ata_CrcErrors {
        get {
            return ResourceManager.GetString("Ata_CrcErrors", resourceCulture);
        }
    }

    public static string Ata_DataAddressMarkErrors {
        get {
            return ResourceManager.GetString("Ata_DataAddressMarkErrors", resourceCulture);
        }
    }

    public static string Ata_DiskShift {
        get {
            return ResourceManager.GetString("Ata_DiskShift", resourceCulture);
        }
    }

    public static string Ata_EccReadErrors {
        get {
            return ResourceManager.GetString("Ata_EccReadErrors", resourceCulture);
        }
    }

    public static string Ata_EndToEndErrors {
        get {
            return ResourceManager.GetString("Ata_EndToEndErrors", resourceCulture);
        }
    }

    public static string Ata_EraseCountAverage {
        get {
            return ResourceManager.GetString("Ata_EraseCountAverage", resourceCulture);
        }
    }

    public static string Ata_EraseCountMaximum {
        get {
            return ResourceManager.GetString("Ata_EraseCountMaximum", resourceCulture);
        }
    }

    public static string Ata_EraseCountMinimum {
        get {
            return ResourceManager.GetString("Ata_EraseCountMinimum", resourceCulture);
        }
    }

    public static string Ata_EraseCountRated {
        get {
            return ResourceManager.GetString("Ata_EraseCountRated", resourceCulture);
        }
    }

    public static string Ata_EraseCountTotal {
        get {
            return ResourceManager.GetString("Ata_EraseCountTotal", resourceCulture);
        }
    }

    public static string Ata_EraseFails {
        get {
            return ResourceManager.GetString("Ata_EraseFails", resourceCulture);
        }
    }

    public static string Ata_FlashWrites {
        get {
            return ResourceManager.GetString("Ata_FlashWrites", resourceCulture);
        }
    }

    public static string Ata_FlyHeight {
        get {
            return ResourceManager.GetString("Ata_FlyHeight", resourceCulture);
        }
    }

    public static string Ata_FlyHeightAverage {
        get {
            return ResourceManager.GetString("Ata_FlyHeightAverage", resourceCulture);
        }
    }

    public static string Ata_FlyHeightMaximum {
        get {
            return ResourceManager.GetString("Ata_FlyHeightMaximum", resourceCulture);
        }
    }

    public static string Ata_FlyHeightMinimum {
        get {
            return ResourceManager.GetString("Ata_FlyHeightMinimum", resourceCulture);
        }
    }

    public static string Ata_FreeFall {
        get {
            return ResourceManager.GetString("Ata_FreeFall", resourceCulture);
        }
    }

    public static string Ata_FtlWrites {
        get {
            return ResourceManager.GetString("Ata_FtlWrites", resourceCulture);
        }
    }

    public static string Ata_HardwareEccRecovered {
        get {
            return ResourceManager.GetString("Ata_HardwareEccRecovered", resourceCulture);
        }
    }

    public static string Ata_HeadAmplitude {
        get {
            return ResourceManager.GetString("Ata_HeadAmplitude", resourceCulture);
        }
    }

    public static string Ata_HeadFlyingHours {
        get {
            return ResourceManager.GetString("Ata_HeadFlyingHours", resourceCulture);
        }
    }

    public static string Ata_HeadHealth {
        get {
            return ResourceManager.GetString("Ata_HeadHealth", resourceCulture);
        }
    }

    public static string Ata_HeliumLevel {
        get {
            return ResourceManager.GetString("Ata_HeliumLevel", resourceCulture);
        }
    }

    public static string Ata_HighCurrentSpinUp {
        get {
            return ResourceManager.GetString("Ata_HighCurrentSpinUp", resourceCulture);
        }
    }

    public static string Ata_HighFlyWrites {
        get {
            return ResourceManager.GetString("Ata_HighFlyWrites", resourceCulture);
        }
    }

    public static string Ata_HostReads {
        get {
            return ResourceManager.GetString("Ata_HostReads", resourceCulture);
        }
    }

    public static string Ata_HostWrites {
        get {
            return ResourceManager.GetString("Ata_HostWrites", resourceCulture);
        }
    }

    public static string Ata_InitialBadBlocks {
        get {
            return ResourceManager.GetString("Ata_InitialBadBlocks", resourceCulture);
        }
    }

    public static string Ata_InterfaceDownshift {
        get {
            return ResourceManager.GetString("Ata_InterfaceDownshift", resourceCulture);
        }
    }

    public static string Ata_LifeLeft {
        get {
            return ResourceManager.GetString("Ata_LifeLeft", resourceCulture);
        }
    }

    public static string Ata_LifeUsed {
        get {
            return ResourceManager.GetString("Ata_LifeUsed", resourceCulture);
        }
    }

    public static string Ata_LoadCycles {
        get {
            return ResourceManager.GetString("Ata_LoadCycles", resourceCulture);
        }
    }

    public static string Ata_LoadedHours {
        get {
            return ResourceManager.GetString("Ata_LoadedHours", resourceCulture);
        }
    }

    public static string Ata_LoadFriction {
        get {
            return ResourceManager.GetString("Ata_LoadFriction", resourceCulture);
        }
    }

    public static string Ata_LoadRetries {
        get {
            return ResourceManager.GetString("Ata_LoadRetries", resourceCulture);
        }
    }

    public static string Ata_MisalignedWrites {
        get {
            return ResourceManager.GetString("Ata_MisalignedWrites", resourceCulture);
        }
    }

    public static string Ata_OfflineSeekPerformance {
        get {
            return ResourceManager.GetString("Ata_OfflineSeekPerformance", resourceCulture);
        }
    }

    public static string Ata_OfflineUncorrectable {
        get {
            return ResourceManager.GetString("Ata_OfflineUncorrectable", resourceCulture);
        }
    }

    public static string Ata_OffTrackReadErrors {
        get {
            return ResourceManager.GetString("Ata_OffTrackReadErrors", resourceCulture);
        }
    }

    public static string Ata_PendingSectors {
        get {
            return ResourceManager.GetString("Ata_PendingSectors", resourceCulture);
        }
    }

    public static string Ata_PowerFailBackup {
        get {
            return ResourceManager.GetString("Ata_PowerFailBackup", resourceCulture);
        }
    }

    public static string Ata_PowerOffRetract {
        get {
            return ResourceManager.GetString("Ata_PowerOffRetract", resourceCulture);
        }
    }

    public static string Ata_PowerOnTime {
        get {
            return ResourceManager.GetString("Ata_PowerOnTime", resourceCulture);
        }
    }

    public static string Ata_ProgramFails {
        get {
            return ResourceManager.GetString("Ata_ProgramFails", resourceCulture);
        }
    }

    public static string Ata_ProtectMode {
        get {
            return ResourceManager.GetString("Ata_ProtectMode", resourceCulture);
        }
    }

    public static string Ata_RawReadErrorRate {
        get {
            return ResourceManager.GetString("Ata_RawReadErrorRate", resourceCulture);
        }
    }

    public static string Ata_ReadChannelMargin {
        get {
            return ResourceManager.GetString("Ata_ReadChannelMargin", resourceCulture);
        }
    }

    public static string Ata_ReadRetries {
        get {
            return ResourceManager.GetString("Ata_ReadRetries", resourceCulture);
        }
    }

    public static string Ata_ReallocatedSectors {
        get {
            return ResourceManager.GetString("Ata_ReallocatedSectors", resourceCulture);
        }
    }

    public static string Ata_ReallocationEvents {
        get {
            return ResourceManager.GetString("Ata_ReallocationEvents", resourceCulture);
        }
    }

    public static string Ata_ReportedUncorrectable {
        get {
            return ResourceManager.GetString("Ata_ReportedUncorrectable", resourceCulture);
        }
    }

    public static string Ata_SeekErrorRate {
        get {
            return ResourceManager.GetString("Ata_SeekErrorRate", resourceCulture);
        }
    }

    public static string Ata_SeekPerformance {
        get {
            return ResourceManager.GetString("Ata_SeekPerformance", resourceCulture);
        }
    }

    public static string Ata_Shock {
        get {
            return ResourceManager.GetString("Ata_Shock", resourceCulture);
        }
    }

    public static string Ata_SoftEccCorrections {
        get {
            return ResourceManager.GetString("Ata_SoftEccCorrections", resourceCulture);
        }
    }

    public static string Ata_SpareBlocks {
        get {
            return ResourceManager.GetString("Ata_SpareBlocks", resourceCulture);
        }
    }

    public static string Ata_SpinBuzz {
        get {
            return ResourceManager.GetString("Ata_SpinBuzz", resourceCulture);
        }
    }

    public static string Ata_SpinRetries {
        get {
            return ResourceManager.GetString("Ata_SpinRetries", resourceCulture);
        }
    }

    public static string Ata_SpinUpCount {
        get {
            return ResourceManager.GetString("Ata_SpinUpCount", resourceCulture);
        }
    }

    public static string Ata_SpinUpTime {
        get {
            return ResourceManager.GetString("Ata_SpinUpTime", resourceCulture);
        }
    }

    public static string Ata_StartStopCount {
        get {
            return ResourceManager.GetString("Ata_StartStopCount", resourceCulture);
        }
    }

    public static string Ata_Temperature {
        get {
            return ResourceManager.GetString("Ata_Temperature", resourceCulture);
        }
    }

    public static string Ata_ThermalAsperity {
        get {
            return ResourceManager.GetString("Ata_ThermalAsperity", resourceCulture);
        }
    }

    public static string Ata_ThermalThrottle {
        get {
            return ResourceManager.GetString("Ata_ThermalThrottle", resourceCulture);
        }
    }

    public static string Ata_ThroughputPerformance {
        get {
            return ResourceManager.GetString("Ata_ThroughputPerformance", resourceCulture);
        }
    }

    public static string Ata_TorqueAmplification {
        get {
            return ResourceManager.GetString("Ata_TorqueAmplification", resourceCulture);
        }
    }

    public static string Ata_UnexpectedPowerLoss {
        get {
            return ResourceManager.GetString("Ata_UnexpectedPowerLoss", resourceCulture);
        }
    }

    public static string Ata_UsedReservedBlocks {
        get {
            return ResourceManager.GetString("Ata_UsedReservedBlocks", resourceCulture);
        }
    }

    public static string Ata_VibrationDuringRead {
        get {
            return ResourceManager.GetString("Ata_VibrationDuringRead", resourceCulture);
        }
    }

    public static string Ata_VibrationDuringWrite {
        get {
            return ResourceManager.GetString("Ata_VibrationDuringWrite", resourceCulture);
        }
    }

    public static string Ata_WearLeveling {
        get {
            return ResourceManager.GetString("Ata_WearLeveling", resourceCulture);
        }
    }

    public static string Ata_WearRange {
        get {
            return ResourceManager.GetString("Ata_WearRange", resourceCulture);
        }
    }

    public static string Ata_WorkloadHostReads {
        get {
            return ResourceManager.GetString("Ata_WorkloadHostReads", resourceCulture);
        }
    }

    public static string Ata_WorkloadMediaWear {
        get {
            return ResourceManager.GetString("Ata_WorkloadMediaWear", resourceCulture);
        }
    }

    public static string Ata_WorkloadTimer {
        get {
            return ResourceManager.GetString("Ata_WorkloadTimer", resourceCulture);
        }
    }

    public static string Ata_WriteAmplification {
        get {
            return ResourceManager.GetString("Ata_WriteAmplification", resourceCulture);
        }
    }

    public static string Ata_WriteErrorRate {
        get {
            return ResourceManager.GetString("Ata_WriteErrorRate", resourceCulture);
        }
    }

    public static string Nvme_AvailableSpare {
        get {
            return ResourceManager.GetString("Nvme_AvailableSpare", resourceCulture);
        }
    }

    public static string Nvme_AvailableSpareThreshold {
        get {
            return ResourceManager.GetString("Nvme_AvailableSpareThreshold", resourceCulture);
        }
    }

    public static string Nvme_CompositeTemperature {
        get {
            return ResourceManager.GetString("Nvme_CompositeTemperature", resourceCulture);
        }
    }

    public static string Nvme_ControllerBusyTime {
        get {
            return ResourceManager.GetString("Nvme_ControllerBusyTime", resourceCulture);
        }
    }

    public static string Nvme_CriticalCompositeTemperatureTime {
        get {
            return ResourceManager.GetString("Nvme_CriticalCompositeTemperatureTime", resourceCulture);
        }
    }

    public static string Nvme_CriticalWarning {
        get {
            return ResourceManager.GetString("Nvme_CriticalWarning", resourceCulture);
        }
    }

    public static string Nvme_DataUnitsRead {
        get {
            return ResourceManager.GetString("Nvme_DataUnitsRead", resourceCulture);
        }
    }

    public static string Nvme_DataUnitsWritten {
        get {
            return ResourceManager.GetString("Nvme_DataUnitsWritten", resourceCulture);
        }
    }

    public static string Nvme_HostReadCommands {
        get {
            return ResourceManager.GetString("Nvme_HostReadCommands", resourceCulture);
        }
    }

    public static string Nvme_HostWriteCommands {
        get {
            return ResourceManager.GetString("Nvme_HostWriteCommands", resourceCulture);
        }
    }

    public static string Nvme_MediaAndDataIntegrityErrors {
        get {
            return ResourceManager.GetString("Nvme_MediaAndDataIntegrityErrors", resourceCulture);
        }
    }

    public static string Nvme_NumberOfErrorInformationLogEntries {
        get {
            return ResourceManager.GetString("Nvme_NumberOfErrorInformationLogEntries", resourceCulture);
        }
    }

    public static string Nvme_PercentageUsed {
        get {
            return ResourceManager.GetString("Nvme_PercentageUsed", resourceCulture);
        }
    }

    public static string Nvme_PowerOnHours {
        get {
            return ResourceManager.GetString("Nvme_PowerOnHours", resourceCulture);
        }
    }

    public static string Nvme_TemperatureSensor {
        get {
            return ResourceManager.GetString("Nvme_TemperatureSensor", resourceCulture);
        }
    }

    public static string Nvme_ThermalManagementTime {
        get {
            return ResourceManager.GetString("Nvme_ThermalManagementTime", resourceCulture);
        }
    }

    public static string Nvme_ThermalManagementTransitions {
        get {
            return ResourceManager.GetString("Nvme_ThermalManagementTransitions", resourceCulture);
        }
    }

    public static string Nvme_UnsafeShutdowns {
        get {
            return ResourceManager.GetString("Nvme_UnsafeShutdowns", resourceCulture);
        }
    }

    public static string Nvme_WarningCompositeTemperatureTime {
        get {
            return ResourceManager.GetString("Nvme_WarningCompositeTemperatureTime", resourceCulture);
        }
    }

    public static string PowerCycles {
        get {
            return ResourceManager.GetString("PowerCycles", resourceCulture);
        }
    }

    public static string VendorSpecific {
        get {
            return ResourceManager.GetString("VendorSpecific", resourceCulture);
        }
    }
}

}
