namespace SelmeZa.Common.Properties {
    public partial class StringConstants {
        
        public static string Dashboard_Drives {
            get {
                return ResourceManager.GetString("Dashboard_Drives", resourceCulture);
            }
        }
        
        public static string Dashboard_Drives_Tooltip {
            get {
                return ResourceManager.GetString("Dashboard_Drives_Tooltip", resourceCulture);
            }
        }
        
        public static string Dashboard_Estimating {
            get {
                return ResourceManager.GetString("Dashboard_Estimating", resourceCulture);
            }
        }
        
        public static string Dashboard_Finalizing {
            get {
                return ResourceManager.GetString("Dashboard_Finalizing", resourceCulture);
            }
        }
        
        public static string Dashboard_NoEstimate {
            get {
                return ResourceManager.GetString("Dashboard_NoEstimate", resourceCulture);
            }
        }
        
        public static string Dashboard_NotAvailable {
            get {
                return ResourceManager.GetString("Dashboard_NotAvailable", resourceCulture);
            }
        }
        
        public static string Dashboard_Pausing {
            get {
                return ResourceManager.GetString("Dashboard_Pausing", resourceCulture);
            }
        }
        
        public static string Dashboard_Preparing {
            get {
                return ResourceManager.GetString("Dashboard_Preparing", resourceCulture);
            }
        }
        
        public static string Dashboard_Progress {
            get {
                return ResourceManager.GetString("Dashboard_Progress", resourceCulture);
            }
        }
        
        public static string Dashboard_Progress_Tooltip {
            get {
                return ResourceManager.GetString("Dashboard_Progress_Tooltip", resourceCulture);
            }
        }
        
        public static string Dashboard_Stopping {
            get {
                return ResourceManager.GetString("Dashboard_Stopping", resourceCulture);
            }
        }
        
        public static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        public static string DeleteTasks {
            get {
                return ResourceManager.GetString("DeleteTasks", resourceCulture);
            }
        }
        
        public static string Device_LastTask {
            get {
                return ResourceManager.GetString("Device_LastTask", resourceCulture);
            }
        }
        
        public static string Device_Widget_EmptyState {
            get {
                return ResourceManager.GetString("Device_Widget_EmptyState", resourceCulture);
            }
        }
        
        public static string DeviceBox_Chip_Locked {
            get {
                return ResourceManager.GetString("DeviceBox_Chip_Locked", resourceCulture);
            }
        }
        
        public static string DeviceBox_Selection_Allow {
            get {
                return ResourceManager.GetString("DeviceBox_Selection_Allow", resourceCulture);
            }
        }
        
        public static string DeviceBox_Selection_Restrict {
            get {
                return ResourceManager.GetString("DeviceBox_Selection_Restrict", resourceCulture);
            }
        }
        
        public static string DeviceBox_SpecialInfo_BOOT {
            get {
                return ResourceManager.GetString("DeviceBox_SpecialInfo_BOOT", resourceCulture);
            }
        }
        
        public static string DeviceBox_SpecialInfo_INUSE {
            get {
                return ResourceManager.GetString("DeviceBox_SpecialInfo_INUSE", resourceCulture);
            }
        }
        
        public static string DeviceBox_Tooltip_AtaLocked {
            get {
                return ResourceManager.GetString("DeviceBox_Tooltip_AtaLocked", resourceCulture);
            }
        }
        
        public static string DeviceBox_Tooltip_AtaLockedOnDashboard {
            get {
                return ResourceManager.GetString("DeviceBox_Tooltip_AtaLockedOnDashboard", resourceCulture);
            }
        }
        
        public static string DeviceBox_Tooltip_InUse {
            get {
                return ResourceManager.GetString("DeviceBox_Tooltip_InUse", resourceCulture);
            }
        }
        
        public static string DeviceBox_Tooltip_InUseByAnotherInstance {
            get {
                return ResourceManager.GetString("DeviceBox_Tooltip_InUseByAnotherInstance", resourceCulture);
            }
        }
        
        public static string DeviceBox_Tooltip_ManuallyDisabled {
            get {
                return ResourceManager.GetString("DeviceBox_Tooltip_ManuallyDisabled", resourceCulture);
            }
        }
        
        public static string DeviceBox_Tooltip_SelectedInOppositeList {
            get {
                return ResourceManager.GetString("DeviceBox_Tooltip_SelectedInOppositeList", resourceCulture);
            }
        }
        
        public static string DeviceBox_UnlockTab_ToolTip {
            get {
                return ResourceManager.GetString("DeviceBox_UnlockTab_ToolTip", resourceCulture);
            }
        }
        
        public static string DeviceInUseByOtherApp {
            get {
                return ResourceManager.GetString("DeviceInUseByOtherApp", resourceCulture);
            }
        }
        
        public static string DeviceList_Loading {
            get {
                return ResourceManager.GetString("DeviceList_Loading", resourceCulture);
            }
        }
        
        public static string DeviceModel {
            get {
                return ResourceManager.GetString("DeviceModel", resourceCulture);
            }
        }
        
        public static string DeviceNotFound {
            get {
                return ResourceManager.GetString("DeviceNotFound", resourceCulture);
            }
        }
        
        public static string DeviceSerial {
            get {
                return ResourceManager.GetString("DeviceSerial", resourceCulture);
            }
        }
        
        public static string DirectoryNotFound {
            get {
                return ResourceManager.GetString("DirectoryNotFound", resourceCulture);
            }
        }
        
        public static string Done_Widget_EmptyState {
            get {
                return ResourceManager.GetString("Done_Widget_EmptyState", resourceCulture);
            }
        }
        
        public static string Drive_Not_Found {
            get {
                return ResourceManager.GetString("Drive_Not_Found", resourceCulture);
            }
        }
        
        public static string DriveCompare_Apart {
            get {
                return ResourceManager.GetString("DriveCompare_Apart", resourceCulture);
            }
        }
        
        public static string DriveCompare_ApartLittleChanged {
            get {
                return ResourceManager.GetString("DriveCompare_ApartLittleChanged", resourceCulture);
            }
        }
        
        public static string DriveCompare_Caption {
            get {
                return ResourceManager.GetString("DriveCompare_Caption", resourceCulture);
            }
        }
        
        public static string DriveCompare_Change {
            get {
                return ResourceManager.GetString("DriveCompare_Change", resourceCulture);
            }
        }
        
        public static string DriveCompare_Close {
            get {
                return ResourceManager.GetString("DriveCompare_Close", resourceCulture);
            }
        }
        
        public static string DriveCompare_CounterReset {
            get {
                return ResourceManager.GetString("DriveCompare_CounterReset", resourceCulture);
            }
        }
        
        public static string DriveCompare_Current {
            get {
                return ResourceManager.GetString("DriveCompare_Current", resourceCulture);
            }
        }
        
        public static string DriveCompare_FarmCheck {
            get {
                return ResourceManager.GetString("DriveCompare_FarmCheck", resourceCulture);
            }
        }
        
        public static string DriveCompare_FarmPowerCycles {
            get {
                return ResourceManager.GetString("DriveCompare_FarmPowerCycles", resourceCulture);
            }
        }
        
        public static string DriveCompare_FarmPowerOnHours {
            get {
                return ResourceManager.GetString("DriveCompare_FarmPowerOnHours", resourceCulture);
            }
        }
        
        public static string DriveCompare_FlagsCleared {
            get {
                return ResourceManager.GetString("DriveCompare_FlagsCleared", resourceCulture);
            }
        }
        
        public static string DriveCompare_FlagsSet {
            get {
                return ResourceManager.GetString("DriveCompare_FlagsSet", resourceCulture);
            }
        }
        
        public static string DriveCompare_HealthChange {
            get {
                return ResourceManager.GetString("DriveCompare_HealthChange", resourceCulture);
            }
        }
        
        public static string DriveCompare_Metric {
            get {
                return ResourceManager.GetString("DriveCompare_Metric", resourceCulture);
            }
        }
        
        public static string DriveCompare_NoChanges {
            get {
                return ResourceManager.GetString("DriveCompare_NoChanges", resourceCulture);
            }
        }
        
        public static string DriveCompare_NoData {
            get {
                return ResourceManager.GetString("DriveCompare_NoData", resourceCulture);
            }
        }
        
        public static string DriveCompare_NotAvailable {
            get {
                return ResourceManager.GetString("DriveCompare_NotAvailable", resourceCulture);
            }
        }
        
        public static string DriveCompare_RolledBack {
            get {
                return ResourceManager.GetString("DriveCompare_RolledBack", resourceCulture);
            }
        }
        
        public static string DriveCompare_RolledBackTip {
            get {
                return ResourceManager.GetString("DriveCompare_RolledBackTip", resourceCulture);
            }
        }
        
        public static string DriveCompare_SaveCurrent {
            get {
                return ResourceManager.GetString("DriveCompare_SaveCurrent", resourceCulture);
            }
        }
        
        public static string DriveCompare_Saved {
            get {
                return ResourceManager.GetString("DriveCompare_Saved", resourceCulture);
            }
        }
        
        public static string DriveCompare_Step {
            get {
                return ResourceManager.GetString("DriveCompare_Step", resourceCulture);
            }
        }
        
        public static string DriveCompare_Unchanged {
            get {
                return ResourceManager.GetString("DriveCompare_Unchanged", resourceCulture);
            }
        }
        
        public static string DriveDetails_AccessibleMaxAddress {
            get {
                return ResourceManager.GetString("DriveDetails_AccessibleMaxAddress", resourceCulture);
            }
        }
        
        public static string DriveDetails_Advanced {
            get {
                return ResourceManager.GetString("DriveDetails_Advanced", resourceCulture);
            }
        }
        
        public static string DriveDetails_AmaTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_AmaTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_AtaEnduranceTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_AtaEnduranceTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_AtaErrorLogEntries {
            get {
                return ResourceManager.GetString("DriveDetails_AtaErrorLogEntries", resourceCulture);
            }
        }
        
        public static string DriveDetails_AtaErrorLogEntriesTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_AtaErrorLogEntriesTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_AtaHealthNoIssues {
            get {
                return ResourceManager.GetString("DriveDetails_AtaHealthNoIssues", resourceCulture);
            }
        }
        
        public static string DriveDetails_AtaHealthNoIssuesTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_AtaHealthNoIssuesTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_AtaSanitizeTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_AtaSanitizeTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_AtaSecurity {
            get {
                return ResourceManager.GetString("DriveDetails_AtaSecurity", resourceCulture);
            }
        }
        
        public static string DriveDetails_AtaSecurityTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_AtaSecurityTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_AtaStandard {
            get {
                return ResourceManager.GetString("DriveDetails_AtaStandard", resourceCulture);
            }
        }
        
        public static string DriveDetails_AtaStandardTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_AtaStandardTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_AtaTemperatureBarTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_AtaTemperatureBarTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_AtHours {
            get {
                return ResourceManager.GetString("DriveDetails_AtHours", resourceCulture);
            }
        }
        
        public static string DriveDetails_BlockErase {
            get {
                return ResourceManager.GetString("DriveDetails_BlockErase", resourceCulture);
            }
        }
        
        public static string DriveDetails_BridgeEraseMethods {
            get {
                return ResourceManager.GetString("DriveDetails_BridgeEraseMethods", resourceCulture);
            }
        }
        
        public static string DriveDetails_BringOnlineTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_BringOnlineTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_BusyActionTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_BusyActionTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_BusyErasedByCli {
            get {
                return ResourceManager.GetString("DriveDetails_BusyErasedByCli", resourceCulture);
            }
        }
        
        public static string DriveDetails_BusyNoData {
            get {
                return ResourceManager.GetString("DriveDetails_BusyNoData", resourceCulture);
            }
        }
        
        public static string DriveDetails_BusyNoDataNvme {
            get {
                return ResourceManager.GetString("DriveDetails_BusyNoDataNvme", resourceCulture);
            }
        }
        
        public static string DriveDetails_BusyNoDataSata {
            get {
                return ResourceManager.GetString("DriveDetails_BusyNoDataSata", resourceCulture);
            }
        }
        
        public static string DriveDetails_BusyOpenProgress {
            get {
                return ResourceManager.GetString("DriveDetails_BusyOpenProgress", resourceCulture);
            }
        }
        
        public static string DriveDetails_BusyReading {
            get {
                return ResourceManager.GetString("DriveDetails_BusyReading", resourceCulture);
            }
        }
        
        public static string DriveDetails_BusyValue {
            get {
                return ResourceManager.GetString("DriveDetails_BusyValue", resourceCulture);
            }
        }
        
        public static string DriveDetails_Capabilities {
            get {
                return ResourceManager.GetString("DriveDetails_Capabilities", resourceCulture);
            }
        }
        
        public static string DriveDetails_CapabilityNotSupported {
            get {
                return ResourceManager.GetString("DriveDetails_CapabilityNotSupported", resourceCulture);
            }
        }
        
        public static string DriveDetails_CapabilitySupported {
            get {
                return ResourceManager.GetString("DriveDetails_CapabilitySupported", resourceCulture);
            }
        }
        
        public static string DriveDetails_CapacityExactTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_CapacityExactTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_CapacityInBytes {
            get {
                return ResourceManager.GetString("DriveDetails_CapacityInBytes", resourceCulture);
            }
        }
        
        public static string DriveDetails_CapacityTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_CapacityTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_CommandTimeouts {
            get {
                return ResourceManager.GetString("DriveDetails_CommandTimeouts", resourceCulture);
            }
        }
        
        public static string DriveDetails_CommandTimeoutsTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_CommandTimeoutsTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_ControllerBusyTime {
            get {
                return ResourceManager.GetString("DriveDetails_ControllerBusyTime", resourceCulture);
            }
        }
        
        public static string DriveDetails_ControllerBusyTimeHours {
            get {
                return ResourceManager.GetString("DriveDetails_ControllerBusyTimeHours", resourceCulture);
            }
        }
        
        public static string DriveDetails_ControllerBusyTimeMinutes {
            get {
                return ResourceManager.GetString("DriveDetails_ControllerBusyTimeMinutes", resourceCulture);
            }
        }
        
        public static string DriveDetails_ControllerBusyTimeTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_ControllerBusyTimeTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_CriticalWarning_None {
            get {
                return ResourceManager.GetString("DriveDetails_CriticalWarning_None", resourceCulture);
            }
        }
        
        public static string DriveDetails_CriticalWarning_PersistentMemoryReadOnly {
            get {
                return ResourceManager.GetString("DriveDetails_CriticalWarning_PersistentMemoryReadOnly", resourceCulture);
            }
        }
        
        public static string DriveDetails_CriticalWarning_PersistentMemoryReadOnlyDetail {
            get {
                return ResourceManager.GetString("DriveDetails_CriticalWarning_PersistentMemoryReadOnlyDetail", resourceCulture);
            }
        }
        
        public static string DriveDetails_CriticalWarning_ReadOnly {
            get {
                return ResourceManager.GetString("DriveDetails_CriticalWarning_ReadOnly", resourceCulture);
            }
        }
        
        public static string DriveDetails_CriticalWarning_ReadOnlyDetail {
            get {
                return ResourceManager.GetString("DriveDetails_CriticalWarning_ReadOnlyDetail", resourceCulture);
            }
        }
        
        public static string DriveDetails_CriticalWarning_ReliabilityDegraded {
            get {
                return ResourceManager.GetString("DriveDetails_CriticalWarning_ReliabilityDegraded", resourceCulture);
            }
        }
        
        public static string DriveDetails_CriticalWarning_ReliabilityDegradedDetail {
            get {
                return ResourceManager.GetString("DriveDetails_CriticalWarning_ReliabilityDegradedDetail", resourceCulture);
            }
        }
        
        public static string DriveDetails_CriticalWarning_SpareBelowThreshold {
            get {
                return ResourceManager.GetString("DriveDetails_CriticalWarning_SpareBelowThreshold", resourceCulture);
            }
        }
        
        public static string DriveDetails_CriticalWarning_SpareBelowThresholdDetail {
            get {
                return ResourceManager.GetString("DriveDetails_CriticalWarning_SpareBelowThresholdDetail", resourceCulture);
            }
        }
        
        public static string DriveDetails_CriticalWarning_Temperature {
            get {
                return ResourceManager.GetString("DriveDetails_CriticalWarning_Temperature", resourceCulture);
            }
        }
        
        public static string DriveDetails_CriticalWarning_TemperatureDetail {
            get {
                return ResourceManager.GetString("DriveDetails_CriticalWarning_TemperatureDetail", resourceCulture);
            }
        }
        
        public static string DriveDetails_CriticalWarning_VolatileBackupFailed {
            get {
                return ResourceManager.GetString("DriveDetails_CriticalWarning_VolatileBackupFailed", resourceCulture);
            }
        }
        
        public static string DriveDetails_CriticalWarning_VolatileBackupFailedDetail {
            get {
                return ResourceManager.GetString("DriveDetails_CriticalWarning_VolatileBackupFailedDetail", resourceCulture);
            }
        }
        
        public static string DriveDetails_CryptoErase {
            get {
                return ResourceManager.GetString("DriveDetails_CryptoErase", resourceCulture);
            }
        }
        
        public static string DriveDetails_DevicePosition {
            get {
                return ResourceManager.GetString("DriveDetails_DevicePosition", resourceCulture);
            }
        }
        
        public static string DriveDetails_DeviceSelfTest {
            get {
                return ResourceManager.GetString("DriveDetails_DeviceSelfTest", resourceCulture);
            }
        }
        
        public static string DriveDetails_DeviceSelfTestTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_DeviceSelfTestTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_EmptyAdapterNote {
            get {
                return ResourceManager.GetString("DriveDetails_EmptyAdapterNote", resourceCulture);
            }
        }
        
        public static string DriveDetails_EmptyAdapterTitle {
            get {
                return ResourceManager.GetString("DriveDetails_EmptyAdapterTitle", resourceCulture);
            }
        }
        
        public static string DriveDetails_Endurance {
            get {
                return ResourceManager.GetString("DriveDetails_Endurance", resourceCulture);
            }
        }
        
        public static string DriveDetails_EnduranceChanged {
            get {
                return ResourceManager.GetString("DriveDetails_EnduranceChanged", resourceCulture);
            }
        }
        
        public static string DriveDetails_EnduranceRemaining {
            get {
                return ResourceManager.GetString("DriveDetails_EnduranceRemaining", resourceCulture);
            }
        }
        
        public static string DriveDetails_EnduranceSinceFirstInspection {
            get {
                return ResourceManager.GetString("DriveDetails_EnduranceSinceFirstInspection", resourceCulture);
            }
        }
        
        public static string DriveDetails_EnduranceSinceFirstInspectionTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_EnduranceSinceFirstInspectionTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_EnduranceSourceTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_EnduranceSourceTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_EnduranceUnchanged {
            get {
                return ResourceManager.GetString("DriveDetails_EnduranceUnchanged", resourceCulture);
            }
        }
        
        public static string DriveDetails_EnduranceUsed {
            get {
                return ResourceManager.GetString("DriveDetails_EnduranceUsed", resourceCulture);
            }
        }
        
        public static string DriveDetails_EraseNote_Bridge {
            get {
                return ResourceManager.GetString("DriveDetails_EraseNote_Bridge", resourceCulture);
            }
        }
        
        public static string DriveDetails_EraseUnavailableNote {
            get {
                return ResourceManager.GetString("DriveDetails_EraseUnavailableNote", resourceCulture);
            }
        }
        
        public static string DriveDetails_ErrorHistory_CommandTimeouts {
            get {
                return ResourceManager.GetString("DriveDetails_ErrorHistory_CommandTimeouts", resourceCulture);
            }
        }
        
        public static string DriveDetails_ErrorHistory_ReportedUncorrectable {
            get {
                return ResourceManager.GetString("DriveDetails_ErrorHistory_ReportedUncorrectable", resourceCulture);
            }
        }
        
        public static string DriveDetails_ErrorHistoryTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_ErrorHistoryTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_ErrorLogEntries {
            get {
                return ResourceManager.GetString("DriveDetails_ErrorLogEntries", resourceCulture);
            }
        }
        
        public static string DriveDetails_ErrorLogEntriesTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_ErrorLogEntriesTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_FeatureDisabled {
            get {
                return ResourceManager.GetString("DriveDetails_FeatureDisabled", resourceCulture);
            }
        }
        
        public static string DriveDetails_FeatureEnabled {
            get {
                return ResourceManager.GetString("DriveDetails_FeatureEnabled", resourceCulture);
            }
        }
        
        public static string DriveDetails_Firmware {
            get {
                return ResourceManager.GetString("DriveDetails_Firmware", resourceCulture);
            }
        }
        
        public static string DriveDetails_FirmwareTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_FirmwareTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_FormatCryptographicErase {
            get {
                return ResourceManager.GetString("DriveDetails_FormatCryptographicErase", resourceCulture);
            }
        }
        
        public static string DriveDetails_FormatNvm {
            get {
                return ResourceManager.GetString("DriveDetails_FormatNvm", resourceCulture);
            }
        }
        
        public static string DriveDetails_FormatNvmTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_FormatNvmTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_FormatUserDataErase {
            get {
                return ResourceManager.GetString("DriveDetails_FormatUserDataErase", resourceCulture);
            }
        }
        
        public static string DriveDetails_FourKilobyteLbafAvailable {
            get {
                return ResourceManager.GetString("DriveDetails_FourKilobyteLbafAvailable", resourceCulture);
            }
        }
        
        public static string DriveDetails_FromBridge {
            get {
                return ResourceManager.GetString("DriveDetails_FromBridge", resourceCulture);
            }
        }
        
        public static string DriveDetails_FromBridgeTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_FromBridgeTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_Health {
            get {
                return ResourceManager.GetString("DriveDetails_Health", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthBad {
            get {
                return ResourceManager.GetString("DriveDetails_HealthBad", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthGood {
            get {
                return ResourceManager.GetString("DriveDetails_HealthGood", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthMediaError {
            get {
                return ResourceManager.GetString("DriveDetails_HealthMediaError", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthMediaErrors {
            get {
                return ResourceManager.GetString("DriveDetails_HealthMediaErrors", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthNeedsAttention {
            get {
                return ResourceManager.GetString("DriveDetails_HealthNeedsAttention", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthNoIssues {
            get {
                return ResourceManager.GetString("DriveDetails_HealthNoIssues", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthNoIssuesTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_HealthNoIssuesTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthReason_Bridge {
            get {
                return ResourceManager.GetString("DriveDetails_HealthReason_Bridge", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthReason_EnduranceExhausted {
            get {
                return ResourceManager.GetString("DriveDetails_HealthReason_EnduranceExhausted", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthReason_InvalidData {
            get {
                return ResourceManager.GetString("DriveDetails_HealthReason_InvalidData", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthReason_InvalidDataTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_HealthReason_InvalidDataTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthReason_NoSpareThreshold {
            get {
                return ResourceManager.GetString("DriveDetails_HealthReason_NoSpareThreshold", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthReason_NoSpareThresholdTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_HealthReason_NoSpareThresholdTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthReason_SpareNearThreshold {
            get {
                return ResourceManager.GetString("DriveDetails_HealthReason_SpareNearThreshold", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthReason_Unreadable {
            get {
                return ResourceManager.GetString("DriveDetails_HealthReason_Unreadable", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthSpareBelowThreshold {
            get {
                return ResourceManager.GetString("DriveDetails_HealthSpareBelowThreshold", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthStatusHelpTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_HealthStatusHelpTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_HealthTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthUnavailableNote {
            get {
                return ResourceManager.GetString("DriveDetails_HealthUnavailableNote", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthUnavailableNote_Drive {
            get {
                return ResourceManager.GetString("DriveDetails_HealthUnavailableNote_Drive", resourceCulture);
            }
        }
        
        public static string DriveDetails_HealthUnknown {
            get {
                return ResourceManager.GetString("DriveDetails_HealthUnknown", resourceCulture);
            }
        }
        
        public static string DriveDetails_HideSerial {
            get {
                return ResourceManager.GetString("DriveDetails_HideSerial", resourceCulture);
            }
        }
        
        public static string DriveDetails_HostMemoryBuffer {
            get {
                return ResourceManager.GetString("DriveDetails_HostMemoryBuffer", resourceCulture);
            }
        }
        
        public static string DriveDetails_HostMemoryBufferActive {
            get {
                return ResourceManager.GetString("DriveDetails_HostMemoryBufferActive", resourceCulture);
            }
        }
        
        public static string DriveDetails_HostMemoryBufferNotActive {
            get {
                return ResourceManager.GetString("DriveDetails_HostMemoryBufferNotActive", resourceCulture);
            }
        }
        
        public static string DriveDetails_HostMemoryBufferSizesTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_HostMemoryBufferSizesTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_HostMemoryBufferTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_HostMemoryBufferTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_HostProtectedArea {
            get {
                return ResourceManager.GetString("DriveDetails_HostProtectedArea", resourceCulture);
            }
        }
        
        public static string DriveDetails_HostReads {
            get {
                return ResourceManager.GetString("DriveDetails_HostReads", resourceCulture);
            }
        }
        
        public static string DriveDetails_HostReadsTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_HostReadsTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_HostWrites {
            get {
                return ResourceManager.GetString("DriveDetails_HostWrites", resourceCulture);
            }
        }
        
        public static string DriveDetails_HostWritesTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_HostWritesTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_HoursAgo {
            get {
                return ResourceManager.GetString("DriveDetails_HoursAgo", resourceCulture);
            }
        }
        
        public static string DriveDetails_HpaNotSet {
            get {
                return ResourceManager.GetString("DriveDetails_HpaNotSet", resourceCulture);
            }
        }
        
        public static string DriveDetails_HpaSet {
            get {
                return ResourceManager.GetString("DriveDetails_HpaSet", resourceCulture);
            }
        }
        
        public static string DriveDetails_HpaTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_HpaTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_InterfaceCrcErrors {
            get {
                return ResourceManager.GetString("DriveDetails_InterfaceCrcErrors", resourceCulture);
            }
        }
        
        public static string DriveDetails_InterfaceCrcErrorsTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_InterfaceCrcErrorsTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_LastAtaError {
            get {
                return ResourceManager.GetString("DriveDetails_LastAtaError", resourceCulture);
            }
        }
        
        public static string DriveDetails_LastAtaErrorTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_LastAtaErrorTooltip", resourceCulture);
            }
        }
        
        public static string DriveDetails_LessThanHourAgo {
            get {
                return ResourceManager.GetString("DriveDetails_LessThanHourAgo", resourceCulture);
            }
        }
        
        public static string DriveDetails_LinkAtCapability {
            get {
                return ResourceManager.GetString("DriveDetails_LinkAtCapability", resourceCulture);
            }
        }
        
        public static string DriveDetails_LinkBelowCapability {
            get {
                return ResourceManager.GetString("DriveDetails_LinkBelowCapability", resourceCulture);
            }
        }
        
        public static string DriveDetails_LinkBridge {
            get {
                return ResourceManager.GetString("DriveDetails_LinkBridge", resourceCulture);
            }
        }
        
        public static string DriveDetails_LinkConnection {
            get {
                return ResourceManager.GetString("DriveDetails_LinkConnection", resourceCulture);
            }
        }
        
        public static string DriveDetails_LinkDriveMaximum {
            get {
                return ResourceManager.GetString("DriveDetails_LinkDriveMaximum", resourceCulture);
            }
        }
    }
}
