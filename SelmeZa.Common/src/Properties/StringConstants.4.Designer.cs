namespace SelmeZa.Common.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class StringConstants {

        public static string DriveDetails_UnexpectedPowerLossTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_UnexpectedPowerLossTooltip", resourceCulture);
            }
        }

        public static string DriveDetails_UnsafeShutdowns {
            get {
                return ResourceManager.GetString("DriveDetails_UnsafeShutdowns", resourceCulture);
            }
        }

        public static string DriveDetails_UnsafeShutdownsTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_UnsafeShutdownsTooltip", resourceCulture);
            }
        }

        public static string DriveDetails_UnsafeShutdownsValue {
            get {
                return ResourceManager.GetString("DriveDetails_UnsafeShutdownsValue", resourceCulture);
            }
        }

        public static string DriveDetails_UsbBridgeBanner {
            get {
                return ResourceManager.GetString("DriveDetails_UsbBridgeBanner", resourceCulture);
            }
        }

        public static string DriveDetails_UsbBridgeBannerTitle {
            get {
                return ResourceManager.GetString("DriveDetails_UsbBridgeBannerTitle", resourceCulture);
            }
        }

        public static string DriveDetails_UsbBridgeLinkTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_UsbBridgeLinkTooltip", resourceCulture);
            }
        }

        public static string DriveDetails_UsbCommandQueueing {
            get {
                return ResourceManager.GetString("DriveDetails_UsbCommandQueueing", resourceCulture);
            }
        }

        public static string DriveDetails_UsbCommandQueueingTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_UsbCommandQueueingTooltip", resourceCulture);
            }
        }

        public static string DriveDetails_UsbCommandSet {
            get {
                return ResourceManager.GetString("DriveDetails_UsbCommandSet", resourceCulture);
            }
        }

        public static string DriveDetails_UsbCommandSetTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_UsbCommandSetTooltip", resourceCulture);
            }
        }

        public static string DriveDetails_UsbDescriptor {
            get {
                return ResourceManager.GetString("DriveDetails_UsbDescriptor", resourceCulture);
            }
        }

        public static string DriveDetails_UsbDescriptorTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_UsbDescriptorTooltip", resourceCulture);
            }
        }

        public static string DriveDetails_UsbDetails {
            get {
                return ResourceManager.GetString("DriveDetails_UsbDetails", resourceCulture);
            }
        }

        public static string DriveDetails_UsbDeviceRelease {
            get {
                return ResourceManager.GetString("DriveDetails_UsbDeviceRelease", resourceCulture);
            }
        }

        public static string DriveDetails_UsbDeviceReleaseTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_UsbDeviceReleaseTooltip", resourceCulture);
            }
        }

        public static string DriveDetails_UsbLinkAtCapability {
            get {
                return ResourceManager.GetString("DriveDetails_UsbLinkAtCapability", resourceCulture);
            }
        }

        public static string DriveDetails_UsbLinkBelowCapability {
            get {
                return ResourceManager.GetString("DriveDetails_UsbLinkBelowCapability", resourceCulture);
            }
        }

        public static string DriveDetails_UsbMaxPower {
            get {
                return ResourceManager.GetString("DriveDetails_UsbMaxPower", resourceCulture);
            }
        }

        public static string DriveDetails_UsbMaxPowerTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_UsbMaxPowerTooltip", resourceCulture);
            }
        }

        public static string DriveDetails_UsbMaxPowerValue {
            get {
                return ResourceManager.GetString("DriveDetails_UsbMaxPowerValue", resourceCulture);
            }
        }

        public static string DriveDetails_UsbPort {
            get {
                return ResourceManager.GetString("DriveDetails_UsbPort", resourceCulture);
            }
        }

        public static string DriveDetails_UsbPortOnlyValue {
            get {
                return ResourceManager.GetString("DriveDetails_UsbPortOnlyValue", resourceCulture);
            }
        }

        public static string DriveDetails_UsbPortTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_UsbPortTooltip", resourceCulture);
            }
        }

        public static string DriveDetails_UsbPortValue {
            get {
                return ResourceManager.GetString("DriveDetails_UsbPortValue", resourceCulture);
            }
        }

        public static string DriveDetails_UsbRemovable {
            get {
                return ResourceManager.GetString("DriveDetails_UsbRemovable", resourceCulture);
            }
        }

        public static string DriveDetails_UsbRemovableNo {
            get {
                return ResourceManager.GetString("DriveDetails_UsbRemovableNo", resourceCulture);
            }
        }

        public static string DriveDetails_UsbRemovableTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_UsbRemovableTooltip", resourceCulture);
            }
        }

        public static string DriveDetails_UsbRemovableYes {
            get {
                return ResourceManager.GetString("DriveDetails_UsbRemovableYes", resourceCulture);
            }
        }

        public static string DriveDetails_UsbTransport {
            get {
                return ResourceManager.GetString("DriveDetails_UsbTransport", resourceCulture);
            }
        }

        public static string DriveDetails_UsbTransportBulkOnly {
            get {
                return ResourceManager.GetString("DriveDetails_UsbTransportBulkOnly", resourceCulture);
            }
        }

        public static string DriveDetails_UsbTransportBulkOnlyTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_UsbTransportBulkOnlyTooltip", resourceCulture);
            }
        }

        public static string DriveDetails_UsbTransportUasp {
            get {
                return ResourceManager.GetString("DriveDetails_UsbTransportUasp", resourceCulture);
            }
        }

        public static string DriveDetails_UsbTransportUaspTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_UsbTransportUaspTooltip", resourceCulture);
            }
        }

        public static string DriveDetails_UsbUnmap {
            get {
                return ResourceManager.GetString("DriveDetails_UsbUnmap", resourceCulture);
            }
        }

        public static string DriveDetails_UsbUnmapTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_UsbUnmapTooltip", resourceCulture);
            }
        }

        public static string DriveDetails_UsbVidPid {
            get {
                return ResourceManager.GetString("DriveDetails_UsbVidPid", resourceCulture);
            }
        }

        public static string DriveDetails_UsbVidPidTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_UsbVidPidTooltip", resourceCulture);
            }
        }

        public static string DriveDetails_UsbWriteCacheDisabledTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_UsbWriteCacheDisabledTooltip", resourceCulture);
            }
        }

        public static string DriveDetails_UsbWriteCacheEnabledTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_UsbWriteCacheEnabledTooltip", resourceCulture);
            }
        }

        public static string DriveDetails_UsbWriteCacheUnknownTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_UsbWriteCacheUnknownTooltip", resourceCulture);
            }
        }

        public static string DriveDetails_VolatileWriteCache {
            get {
                return ResourceManager.GetString("DriveDetails_VolatileWriteCache", resourceCulture);
            }
        }

        public static string DriveDetails_VolatileWriteCacheTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_VolatileWriteCacheTooltip", resourceCulture);
            }
        }

        public static string DriveDetails_WriteCache {
            get {
                return ResourceManager.GetString("DriveDetails_WriteCache", resourceCulture);
            }
        }

        public static string DriveDetails_WriteCacheTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_WriteCacheTooltip", resourceCulture);
            }
        }

        public static string DriveDetails_WriteProtection {
            get {
                return ResourceManager.GetString("DriveDetails_WriteProtection", resourceCulture);
            }
        }

        public static string DriveDetails_WriteProtectionNotAvailable {
            get {
                return ResourceManager.GetString("DriveDetails_WriteProtectionNotAvailable", resourceCulture);
            }
        }

        public static string DriveDetails_WriteProtectionOff {
            get {
                return ResourceManager.GetString("DriveDetails_WriteProtectionOff", resourceCulture);
            }
        }

        public static string DriveDetails_WriteProtectionOn {
            get {
                return ResourceManager.GetString("DriveDetails_WriteProtectionOn", resourceCulture);
            }
        }

        public static string DriveDetails_WriteProtectionTooltip {
            get {
                return ResourceManager.GetString("DriveDetails_WriteProtectionTooltip", resourceCulture);
            }
        }

        public static string DriveHistory_Ago {
            get {
                return ResourceManager.GetString("DriveHistory_Ago", resourceCulture);
            }
        }

        public static string DriveHistory_BackToCurrent {
            get {
                return ResourceManager.GetString("DriveHistory_BackToCurrent", resourceCulture);
            }
        }

        public static string DriveHistory_ChangedSince {
            get {
                return ResourceManager.GetString("DriveHistory_ChangedSince", resourceCulture);
            }
        }

        public static string DriveHistory_ChangedSinceOne {
            get {
                return ResourceManager.GetString("DriveHistory_ChangedSinceOne", resourceCulture);
            }
        }

        public static string DriveHistory_CompareSelected {
            get {
                return ResourceManager.GetString("DriveHistory_CompareSelected", resourceCulture);
            }
        }

        public static string DriveHistory_CompareWithCurrent {
            get {
                return ResourceManager.GetString("DriveHistory_CompareWithCurrent", resourceCulture);
            }
        }

        public static string DriveHistory_CompareWithLive {
            get {
                return ResourceManager.GetString("DriveHistory_CompareWithLive", resourceCulture);
            }
        }

        public static string DriveHistory_DeleteSnapshotCaption {
            get {
                return ResourceManager.GetString("DriveHistory_DeleteSnapshotCaption", resourceCulture);
            }
        }

        public static string DriveHistory_DeleteSnapshotMessage {
            get {
                return ResourceManager.GetString("DriveHistory_DeleteSnapshotMessage", resourceCulture);
            }
        }

        public static string DriveHistory_DuringTask {
            get {
                return ResourceManager.GetString("DriveHistory_DuringTask", resourceCulture);
            }
        }

        public static string DriveHistory_Empty {
            get {
                return ResourceManager.GetString("DriveHistory_Empty", resourceCulture);
            }
        }

        public static string DriveHistory_Failure_BridgeWithoutSmart {
            get {
                return ResourceManager.GetString("DriveHistory_Failure_BridgeWithoutSmart", resourceCulture);
            }
        }

        public static string DriveHistory_Failure_DriveNotFound {
            get {
                return ResourceManager.GetString("DriveHistory_Failure_DriveNotFound", resourceCulture);
            }
        }

        public static string DriveHistory_Failure_ReadError {
            get {
                return ResourceManager.GetString("DriveHistory_Failure_ReadError", resourceCulture);
            }
        }

        public static string DriveHistory_Failure_SmartNotSupported {
            get {
                return ResourceManager.GetString("DriveHistory_Failure_SmartNotSupported", resourceCulture);
            }
        }

        public static string DriveHistory_Failure_Timeout {
            get {
                return ResourceManager.GetString("DriveHistory_Failure_Timeout", resourceCulture);
            }
        }

        public static string DriveHistory_Kind_After {
            get {
                return ResourceManager.GetString("DriveHistory_Kind_After", resourceCulture);
            }
        }

        public static string DriveHistory_Kind_Before {
            get {
                return ResourceManager.GetString("DriveHistory_Kind_Before", resourceCulture);
            }
        }

        public static string DriveHistory_Name_After {
            get {
                return ResourceManager.GetString("DriveHistory_Name_After", resourceCulture);
            }
        }

        public static string DriveHistory_Name_Before {
            get {
                return ResourceManager.GetString("DriveHistory_Name_Before", resourceCulture);
            }
        }

        public static string DriveHistory_Name_During {
            get {
                return ResourceManager.GetString("DriveHistory_Name_During", resourceCulture);
            }
        }

        public static string DriveHistory_Name_Initial {
            get {
                return ResourceManager.GetString("DriveHistory_Name_Initial", resourceCulture);
            }
        }

        public static string DriveHistory_Name_Manual {
            get {
                return ResourceManager.GetString("DriveHistory_Name_Manual", resourceCulture);
            }
        }

        public static string DriveHistory_NewerSnapshot {
            get {
                return ResourceManager.GetString("DriveHistory_NewerSnapshot", resourceCulture);
            }
        }

        public static string DriveHistory_NextPage {
            get {
                return ResourceManager.GetString("DriveHistory_NextPage", resourceCulture);
            }
        }

        public static string DriveHistory_NoChangesSince {
            get {
                return ResourceManager.GetString("DriveHistory_NoChangesSince", resourceCulture);
            }
        }

        public static string DriveHistory_OlderSnapshot {
            get {
                return ResourceManager.GetString("DriveHistory_OlderSnapshot", resourceCulture);
            }
        }

        public static string DriveHistory_Open {
            get {
                return ResourceManager.GetString("DriveHistory_Open", resourceCulture);
            }
        }

        public static string DriveHistory_Outcome_Completed {
            get {
                return ResourceManager.GetString("DriveHistory_Outcome_Completed", resourceCulture);
            }
        }

        public static string DriveHistory_Outcome_Failed {
            get {
                return ResourceManager.GetString("DriveHistory_Outcome_Failed", resourceCulture);
            }
        }

        public static string DriveHistory_Outcome_Paused {
            get {
                return ResourceManager.GetString("DriveHistory_Outcome_Paused", resourceCulture);
            }
        }

        public static string DriveHistory_Outcome_Stopped {
            get {
                return ResourceManager.GetString("DriveHistory_Outcome_Stopped", resourceCulture);
            }
        }

        public static string DriveHistory_PageRange {
            get {
                return ResourceManager.GetString("DriveHistory_PageRange", resourceCulture);
            }
        }

        public static string DriveHistory_PreviousPage {
            get {
                return ResourceManager.GetString("DriveHistory_PreviousPage", resourceCulture);
            }
        }

        public static string DriveHistory_ReadingDrive {
            get {
                return ResourceManager.GetString("DriveHistory_ReadingDrive", resourceCulture);
            }
        }

        public static string DriveHistory_ReadLater {
            get {
                return ResourceManager.GetString("DriveHistory_ReadLater", resourceCulture);
            }
        }

        public static string DriveHistory_Rename {
            get {
                return ResourceManager.GetString("DriveHistory_Rename", resourceCulture);
            }
        }

        public static string DriveHistory_RowActions {
            get {
                return ResourceManager.GetString("DriveHistory_RowActions", resourceCulture);
            }
        }

        public static string DriveHistory_SelectOneMore {
            get {
                return ResourceManager.GetString("DriveHistory_SelectOneMore", resourceCulture);
            }
        }

        public static string DriveHistory_SnapshotBanner {
            get {
                return ResourceManager.GetString("DriveHistory_SnapshotBanner", resourceCulture);
            }
        }

        public static string DriveHistory_Source_Automatic {
            get {
                return ResourceManager.GetString("DriveHistory_Source_Automatic", resourceCulture);
            }
        }

        public static string DriveHistory_Source_Initial {
            get {
                return ResourceManager.GetString("DriveHistory_Source_Initial", resourceCulture);
            }
        }

        public static string DriveHistory_Source_Manual {
            get {
                return ResourceManager.GetString("DriveHistory_Source_Manual", resourceCulture);
            }
        }

        public static string DriveHistory_TakeSnapshot {
            get {
                return ResourceManager.GetString("DriveHistory_TakeSnapshot", resourceCulture);
            }
        }

        public static string DriveHistory_TakingFirstSnapshot {
            get {
                return ResourceManager.GetString("DriveHistory_TakingFirstSnapshot", resourceCulture);
            }
        }

        public static string DriveHistory_TakingSnapshot {
            get {
                return ResourceManager.GetString("DriveHistory_TakingSnapshot", resourceCulture);
            }
        }

        public static string DriveHistory_Title {
            get {
                return ResourceManager.GetString("DriveHistory_Title", resourceCulture);
            }
        }

        public static string DriveHistory_Today {
            get {
                return ResourceManager.GetString("DriveHistory_Today", resourceCulture);
            }
        }

        public static string DriveHistory_UsageRead {
            get {
                return ResourceManager.GetString("DriveHistory_UsageRead", resourceCulture);
            }
        }

        public static string DriveHistory_UsageWritten {
            get {
                return ResourceManager.GetString("DriveHistory_UsageWritten", resourceCulture);
            }
        }

        public static string DriveHistory_WinPEWarning {
            get {
                return ResourceManager.GetString("DriveHistory_WinPEWarning", resourceCulture);
            }
        }

        public static string DriveHistory_Yesterday {
            get {
                return ResourceManager.GetString("DriveHistory_Yesterday", resourceCulture);
            }
        }

        public static string DriveInaccessibleError {
            get {
                return ResourceManager.GetString("DriveInaccessibleError", resourceCulture);
            }
        }

        public static string DriveScreenshot_BridgeBlocksNote {
            get {
                return ResourceManager.GetString("DriveScreenshot_BridgeBlocksNote", resourceCulture);
            }
        }

        public static string DriveScreenshot_Caption {
            get {
                return ResourceManager.GetString("DriveScreenshot_Caption", resourceCulture);
            }
        }

        public static string DriveScreenshot_CopyImage {
            get {
                return ResourceManager.GetString("DriveScreenshot_CopyImage", resourceCulture);
            }
        }

        public static string DriveScreenshot_CriticalTemperatureTime {
            get {
                return ResourceManager.GetString("DriveScreenshot_CriticalTemperatureTime", resourceCulture);
            }
        }

        public static string DriveScreenshot_Decoded {
            get {
                return ResourceManager.GetString("DriveScreenshot_Decoded", resourceCulture);
            }
        }

        public static string DriveScreenshot_ErrorLogEntries {
            get {
                return ResourceManager.GetString("DriveScreenshot_ErrorLogEntries", resourceCulture);
            }
        }

        public static string DriveScreenshot_Firmware {
            get {
                return ResourceManager.GetString("DriveScreenshot_Firmware", resourceCulture);
            }
        }

        public static string DriveScreenshot_FullSmart {
            get {
                return ResourceManager.GetString("DriveScreenshot_FullSmart", resourceCulture);
            }
        }

        public static string DriveScreenshot_KindHdd {
            get {
                return ResourceManager.GetString("DriveScreenshot_KindHdd", resourceCulture);
            }
        }

        public static string DriveScreenshot_KindSata {
            get {
                return ResourceManager.GetString("DriveScreenshot_KindSata", resourceCulture);
            }
        }

        public static string DriveScreenshot_KindSataHdd {
            get {
                return ResourceManager.GetString("DriveScreenshot_KindSataHdd", resourceCulture);
            }
        }

        public static string DriveScreenshot_KindSataSsd {
            get {
                return ResourceManager.GetString("DriveScreenshot_KindSataSsd", resourceCulture);
            }
        }

        public static string DriveScreenshot_KindSsd {
            get {
                return ResourceManager.GetString("DriveScreenshot_KindSsd", resourceCulture);
            }
        }

        public static string DriveScreenshot_LinkMaximum {
            get {
                return ResourceManager.GetString("DriveScreenshot_LinkMaximum", resourceCulture);
            }
        }

        public static string DriveScreenshot_NormalizedShort {
            get {
                return ResourceManager.GetString("DriveScreenshot_NormalizedShort", resourceCulture);
            }
        }

        public static string DriveScreenshot_Overview {
            get {
                return ResourceManager.GetString("DriveScreenshot_Overview", resourceCulture);
            }
        }

        public static string DriveScreenshot_Raw {
            get {
                return ResourceManager.GetString("DriveScreenshot_Raw", resourceCulture);
            }
        }

        public static string DriveScreenshot_RotationRate {
            get {
                return ResourceManager.GetString("DriveScreenshot_RotationRate", resourceCulture);
            }
        }

        public static string DriveScreenshot_SaveCaption {
            get {
                return ResourceManager.GetString("DriveScreenshot_SaveCaption", resourceCulture);
            }
        }

        public static string DriveScreenshot_SaveFailed {
            get {
                return ResourceManager.GetString("DriveScreenshot_SaveFailed", resourceCulture);
            }
        }

        public static string DriveScreenshot_SavePng {
            get {
                return ResourceManager.GetString("DriveScreenshot_SavePng", resourceCulture);
            }
        }

        public static string DriveScreenshot_Selected {
            get {
                return ResourceManager.GetString("DriveScreenshot_Selected", resourceCulture);
            }
        }

        public static string DriveScreenshot_SmartTitle {
            get {
                return ResourceManager.GetString("DriveScreenshot_SmartTitle", resourceCulture);
            }
        }

        public static string DriveScreenshot_SmartTitleRaw {
            get {
                return ResourceManager.GetString("DriveScreenshot_SmartTitleRaw", resourceCulture);
            }
        }

        public static string DriveScreenshot_ThresholdShort {
            get {
                return ResourceManager.GetString("DriveScreenshot_ThresholdShort", resourceCulture);
            }
        }

        public static string DriveScreenshot_UsbBridge {
            get {
                return ResourceManager.GetString("DriveScreenshot_UsbBridge", resourceCulture);
            }
        }

        public static string DriveScreenshot_ViaUsb {
            get {
                return ResourceManager.GetString("DriveScreenshot_ViaUsb", resourceCulture);
            }
        }

        public static string DriveScreenshot_ViaUsbBulkOnly {
            get {
                return ResourceManager.GetString("DriveScreenshot_ViaUsbBulkOnly", resourceCulture);
            }
        }

        public static string DriveScreenshot_ViaUsbUasp {
            get {
                return ResourceManager.GetString("DriveScreenshot_ViaUsbUasp", resourceCulture);
            }
        }

        public static string DriveScreenshot_WarningTemperatureTime {
            get {
                return ResourceManager.GetString("DriveScreenshot_WarningTemperatureTime", resourceCulture);
            }
        }

        public static string Email {
            get {
                return ResourceManager.GetString("Email", resourceCulture);
            }
        }

        public static string EmailIsRequired {
            get {
                return ResourceManager.GetString("EmailIsRequired", resourceCulture);
            }
        }

        public static string EnableApplicationAutoUpdates {
            get {
                return ResourceManager.GetString("EnableApplicationAutoUpdates", resourceCulture);
            }
        }

        public static string EnableApplicationAutoUpdatesDescription {
            get {
                return ResourceManager.GetString("EnableApplicationAutoUpdatesDescription", resourceCulture);
            }
        }

        public static string EnableTelemetryDescription {
            get {
                return ResourceManager.GetString("EnableTelemetryDescription", resourceCulture);
            }
        }

        public static string EnableTelemetryHeader {
            get {
                return ResourceManager.GetString("EnableTelemetryHeader", resourceCulture);
            }
        }

        public static string EncryptedDrive_Warning_Message {
            get {
                return ResourceManager.GetString("EncryptedDrive_Warning_Message", resourceCulture);
            }
        }

        public static string EncryptedDrive_Warning_Title {
            get {
                return ResourceManager.GetString("EncryptedDrive_Warning_Title", resourceCulture);
            }
        }

        public static string Ended {
            get {
                return ResourceManager.GetString("Ended", resourceCulture);
            }
        }

        public static string EndOffset {
            get {
                return ResourceManager.GetString("EndOffset", resourceCulture);
            }
        }

        public static string EndOffset_Backup_ToolTip {
            get {
                return ResourceManager.GetString("EndOffset_Backup_ToolTip", resourceCulture);
            }
        }

        public static string EndOffset_Clone_ToolTip {
            get {
                return ResourceManager.GetString("EndOffset_Clone_ToolTip", resourceCulture);
            }
        }

        public static string EndOffset_Erase_ToolTip {
            get {
                return ResourceManager.GetString("EndOffset_Erase_ToolTip", resourceCulture);
            }
        }

        public static string EndOffset_Restore_ToolTip {
            get {
                return ResourceManager.GetString("EndOffset_Restore_ToolTip", resourceCulture);
            }
        }

        public static string EndUserLicenseAgreement {
            get {
                return ResourceManager.GetString("EndUserLicenseAgreement", resourceCulture);
            }
        }

        public static string EnterYesConfirmation {
            get {
                return ResourceManager.GetString("EnterYesConfirmation", resourceCulture);
            }
        }

        public static string Erase {
            get {
                return ResourceManager.GetString("Erase", resourceCulture);
            }
        }

        public static string Erase_CheckDeviceGone {
            get {
                return ResourceManager.GetString("Erase_CheckDeviceGone", resourceCulture);
            }
        }

        public static string Erase_CheckFailed {
            get {
                return ResourceManager.GetString("Erase_CheckFailed", resourceCulture);
            }
        }

        public static string Erase_CheckReadErrors {
            get {
                return ResourceManager.GetString("Erase_CheckReadErrors", resourceCulture);
            }
        }

        public static string Erase_CheckSanitizeRunning {
            get {
                return ResourceManager.GetString("Erase_CheckSanitizeRunning", resourceCulture);
            }
        }

        public static string Erase_CheckSignatureGone {
            get {
                return ResourceManager.GetString("Erase_CheckSignatureGone", resourceCulture);
            }
        }

        public static string Erase_CheckSignatureLeft {
            get {
                return ResourceManager.GetString("Erase_CheckSignatureLeft", resourceCulture);
            }
        }

        public static string Erase_CheckSignatureLeftAndReadErrors {
            get {
                return ResourceManager.GetString("Erase_CheckSignatureLeftAndReadErrors", resourceCulture);
            }
        }

        public static string Erase_CheckWriteErrorsReadErrors {
            get {
                return ResourceManager.GetString("Erase_CheckWriteErrorsReadErrors", resourceCulture);
            }
        }

        public static string Erase_CheckWriteErrorsSignatureGone {
            get {
                return ResourceManager.GetString("Erase_CheckWriteErrorsSignatureGone", resourceCulture);
            }
        }

        public static string Erase_CheckWriteErrorsSignatureLeft {
            get {
                return ResourceManager.GetString("Erase_CheckWriteErrorsSignatureLeft", resourceCulture);
            }
        }

        public static string Erase_CheckWriteErrorsSignatureLeftAndReadErrors {
            get {
                return ResourceManager.GetString("Erase_CheckWriteErrorsSignatureLeftAndReadErrors", resourceCulture);
            }
        }

        public static string Erase_ConnectedThroughUsbBridge {
            get {
                return ResourceManager.GetString("Erase_ConnectedThroughUsbBridge", resourceCulture);
            }
        }

        public static string Erase_FileSystemFormat_DeviceGone {
            get {
                return ResourceManager.GetString("Erase_FileSystemFormat_DeviceGone", resourceCulture);
            }
        }

        public static string Erase_FileSystemFormat_Failed {
            get {
                return ResourceManager.GetString("Erase_FileSystemFormat_Failed", resourceCulture);
            }
        }

        public static string Erase_FormatFileSystem {
            get {
                return ResourceManager.GetString("Erase_FormatFileSystem", resourceCulture);
            }
        }

        public static string Erase_FormatFileSystem_Disabled_ToolTip {
            get {
                return ResourceManager.GetString("Erase_FormatFileSystem_Disabled_ToolTip", resourceCulture);
            }
        }

        public static string Erase_FormatFileSystem_ToolTip {
            get {
                return ResourceManager.GetString("Erase_FormatFileSystem_ToolTip", resourceCulture);
            }
        }

        public static string Erase_FormatNvm_DeviceGone {
            get {
                return ResourceManager.GetString("Erase_FormatNvm_DeviceGone", resourceCulture);
            }
        }

        public static string Erase_FormatNvm_NotFinished {
            get {
                return ResourceManager.GetString("Erase_FormatNvm_NotFinished", resourceCulture);
            }
        }

        public static string Erase_FormatNvm_NotStarted {
            get {
                return ResourceManager.GetString("Erase_FormatNvm_NotStarted", resourceCulture);
            }
        }

        public static string Erase_FormattingTo {
            get {
                return ResourceManager.GetString("Erase_FormattingTo", resourceCulture);
            }
        }

        public static string Erase_ModeNotAllowedOverUsb {
            get {
                return ResourceManager.GetString("Erase_ModeNotAllowedOverUsb", resourceCulture);
            }
        }

        public static string Erase_ModeNotSupportedByDrive {
            get {
                return ResourceManager.GetString("Erase_ModeNotSupportedByDrive", resourceCulture);
            }
        }

        public static string Erase_ModeRequiresWinPe {
            get {
                return ResourceManager.GetString("Erase_ModeRequiresWinPe", resourceCulture);
            }
        }

        public static string Erase_ModeSupportUnreadable {
            get {
                return ResourceManager.GetString("Erase_ModeSupportUnreadable", resourceCulture);
            }
        }

        public static string Erase_Sanitize_AlreadyRunning {
            get {
                return ResourceManager.GetString("Erase_Sanitize_AlreadyRunning", resourceCulture);
            }
        }

        public static string Erase_Sanitize_DeviceGone {
            get {
                return ResourceManager.GetString("Erase_Sanitize_DeviceGone", resourceCulture);
            }
        }

        public static string Erase_Sanitize_Failed {
            get {
                return ResourceManager.GetString("Erase_Sanitize_Failed", resourceCulture);
            }
        }

        public static string Erase_Sanitize_FailureMode {
            get {
                return ResourceManager.GetString("Erase_Sanitize_FailureMode", resourceCulture);
            }
        }

        public static string Erase_Sanitize_Frozen {
            get {
                return ResourceManager.GetString("Erase_Sanitize_Frozen", resourceCulture);
            }
        }

        public static string Erase_Sanitize_NotFinished {
            get {
                return ResourceManager.GetString("Erase_Sanitize_NotFinished", resourceCulture);
            }
        }

        public static string Erase_Sanitize_NotRunning {
            get {
                return ResourceManager.GetString("Erase_Sanitize_NotRunning", resourceCulture);
            }
        }

        public static string Erase_Sanitize_NotStarted {
            get {
                return ResourceManager.GetString("Erase_Sanitize_NotStarted", resourceCulture);
            }
        }

        public static string Erase_Sanitize_ProgressUnavailable {
            get {
                return ResourceManager.GetString("Erase_Sanitize_ProgressUnavailable", resourceCulture);
            }
        }

        public static string Erase_SecureErase_CountExpired {
            get {
                return ResourceManager.GetString("Erase_SecureErase_CountExpired", resourceCulture);
            }
        }

        public static string Erase_SecureErase_DeviceGone {
            get {
                return ResourceManager.GetString("Erase_SecureErase_DeviceGone", resourceCulture);
            }
        }

        public static string Erase_SecureErase_Failed {
            get {
                return ResourceManager.GetString("Erase_SecureErase_Failed", resourceCulture);
            }
        }

        public static string Erase_SecureErase_FailedWithPasswordSet {
            get {
                return ResourceManager.GetString("Erase_SecureErase_FailedWithPasswordSet", resourceCulture);
            }
        }

        public static string Erase_SecureErase_Frozen {
            get {
                return ResourceManager.GetString("Erase_SecureErase_Frozen", resourceCulture);
            }
        }

        public static string Erase_SecureErase_Locked {
            get {
                return ResourceManager.GetString("Erase_SecureErase_Locked", resourceCulture);
            }
        }

        public static string Erase_SecureErase_NotFinished {
            get {
                return ResourceManager.GetString("Erase_SecureErase_NotFinished", resourceCulture);
            }
        }

        public static string Erase_SecureErase_NotStarted {
            get {
                return ResourceManager.GetString("Erase_SecureErase_NotStarted", resourceCulture);
            }
        }
    }
}
