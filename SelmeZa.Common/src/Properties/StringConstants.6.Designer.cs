namespace SelmeZa.Common.Properties {
    public partial class StringConstants {
        
        public static string BackupTargetIsDrive {
            get {
                return ResourceManager.GetString("BackupTargetIsDrive", resourceCulture);
            }
        }
        
        public static string BitlockerBackup {
            get {
                return ResourceManager.GetString("BitlockerBackup", resourceCulture);
            }
        }
        
        public static string ContinueLastSession {
            get {
                return ResourceManager.GetString("ContinueLastSession", resourceCulture);
            }
        }
        
        public static string ContinueRestoreWithRangeOrSmallTarget {
            get {
                return ResourceManager.GetString("ContinueRestoreWithRangeOrSmallTarget", resourceCulture);
            }
        }
        
        public static string ContinueWithSmallTarget {
            get {
                return ResourceManager.GetString("ContinueWithSmallTarget", resourceCulture);
            }
        }
        
        public static string DeleteRowsFromDonePanel {
            get {
                return ResourceManager.GetString("DeleteRowsFromDonePanel", resourceCulture);
            }
        }
        
        public static string Pause {
            get {
                return ResourceManager.GetString("Pause", resourceCulture);
            }
        }
        
        public static string ProcessInProgress_CompletedSuccessfully {
            get {
                return ResourceManager.GetString("ProcessInProgress_CompletedSuccessfully", resourceCulture);
            }
        }
        
        public static string ProcessInProgress_ReadWriteErrorHelp {
            get {
                return ResourceManager.GetString("ProcessInProgress_ReadWriteErrorHelp", resourceCulture);
            }
        }
        
        public static string ProcessSettingsValidator_BeyondBoundaries {
            get {
                return ResourceManager.GetString("ProcessSettingsValidator_BeyondBoundaries", resourceCulture);
            }
        }
        
        public static string ProcessSettingsValidator_ByteOffsetIsLargerThanSource {
            get {
                return ResourceManager.GetString("ProcessSettingsValidator_ByteOffsetIsLargerThanSource", resourceCulture);
            }
        }
        
        public static string ProcessSettingsValidator_ByteOffsetIsLessThan0 {
            get {
                return ResourceManager.GetString("ProcessSettingsValidator_ByteOffsetIsLessThan0", resourceCulture);
            }
        }
        
        public static string ProcessSettingsValidator_BytesOffsetLargeThanSourceSize {
            get {
                return ResourceManager.GetString("ProcessSettingsValidator_BytesOffsetLargeThanSourceSize", resourceCulture);
            }
        }
        
        public static string ProcessSettingsValidator_LastByteIsLargetThanSource {
            get {
                return ResourceManager.GetString("ProcessSettingsValidator_LastByteIsLargetThanSource", resourceCulture);
            }
        }
        
        public static string Progress_Widget_EmptyState {
            get {
                return ResourceManager.GetString("Progress_Widget_EmptyState", resourceCulture);
            }
        }
        
        public static string Read {
            get {
                return ResourceManager.GetString("Read", resourceCulture);
            }
        }
        
        public static string ReadingArchiveFile {
            get {
                return ResourceManager.GetString("ReadingArchiveFile", resourceCulture);
            }
        }
        
        public static string ReadSpeed {
            get {
                return ResourceManager.GetString("ReadSpeed", resourceCulture);
            }
        }
        
        public static string Report_Bridge {
            get {
                return ResourceManager.GetString("Report_Bridge", resourceCulture);
            }
        }
        
        public static string Report_Bus {
            get {
                return ResourceManager.GetString("Report_Bus", resourceCulture);
            }
        }
        
        public static string Report_Capacity {
            get {
                return ResourceManager.GetString("Report_Capacity", resourceCulture);
            }
        }
        
        public static string Report_Created {
            get {
                return ResourceManager.GetString("Report_Created", resourceCulture);
            }
        }
        
        public static string Report_Date {
            get {
                return ResourceManager.GetString("Report_Date", resourceCulture);
            }
        }
        
        public static string Report_Detail {
            get {
                return ResourceManager.GetString("Report_Detail", resourceCulture);
            }
        }
        
        public static string Report_Drive {
            get {
                return ResourceManager.GetString("Report_Drive", resourceCulture);
            }
        }
        
        public static string Report_FileSystem {
            get {
                return ResourceManager.GetString("Report_FileSystem", resourceCulture);
            }
        }
        
        public static string Report_Free {
            get {
                return ResourceManager.GetString("Report_Free", resourceCulture);
            }
        }
        
        public static string Report_Label {
            get {
                return ResourceManager.GetString("Report_Label", resourceCulture);
            }
        }
        
        public static string Report_Letter {
            get {
                return ResourceManager.GetString("Report_Letter", resourceCulture);
            }
        }
        
        public static string Report_Location {
            get {
                return ResourceManager.GetString("Report_Location", resourceCulture);
            }
        }
        
        public static string Report_Model {
            get {
                return ResourceManager.GetString("Report_Model", resourceCulture);
            }
        }
        
        public static string Report_Namespaces {
            get {
                return ResourceManager.GetString("Report_Namespaces", resourceCulture);
            }
        }
        
        public static string Report_Note {
            get {
                return ResourceManager.GetString("Report_Note", resourceCulture);
            }
        }
        
        public static string Report_Reasons {
            get {
                return ResourceManager.GetString("Report_Reasons", resourceCulture);
            }
        }
        
        public static string Report_Remaining {
            get {
                return ResourceManager.GetString("Report_Remaining", resourceCulture);
            }
        }
        
        public static string Report_SaveCaption {
            get {
                return ResourceManager.GetString("Report_SaveCaption", resourceCulture);
            }
        }
        
        public static string Report_SaveFailed {
            get {
                return ResourceManager.GetString("Report_SaveFailed", resourceCulture);
            }
        }
        
        public static string Report_Security {
            get {
                return ResourceManager.GetString("Report_Security", resourceCulture);
            }
        }
        
        public static string Report_SelfTest {
            get {
                return ResourceManager.GetString("Report_SelfTest", resourceCulture);
            }
        }
        
        public static string Report_SmartStatus {
            get {
                return ResourceManager.GetString("Report_SmartStatus", resourceCulture);
            }
        }
        
        public static string Report_Snapshot {
            get {
                return ResourceManager.GetString("Report_Snapshot", resourceCulture);
            }
        }
        
        public static string Report_Task {
            get {
                return ResourceManager.GetString("Report_Task", resourceCulture);
            }
        }
        
        public static string Report_TemperatureHistory {
            get {
                return ResourceManager.GetString("Report_TemperatureHistory", resourceCulture);
            }
        }
        
        public static string Report_TemperaturePowerCycle {
            get {
                return ResourceManager.GetString("Report_TemperaturePowerCycle", resourceCulture);
            }
        }
        
        public static string Report_Thresholds {
            get {
                return ResourceManager.GetString("Report_Thresholds", resourceCulture);
            }
        }
        
        public static string Report_TimeAbove {
            get {
                return ResourceManager.GetString("Report_TimeAbove", resourceCulture);
            }
        }
        
        public static string Report_Title {
            get {
                return ResourceManager.GetString("Report_Title", resourceCulture);
            }
        }
        
        public static string Report_Usage {
            get {
                return ResourceManager.GetString("Report_Usage", resourceCulture);
            }
        }
        
        public static string Report_Used {
            get {
                return ResourceManager.GetString("Report_Used", resourceCulture);
            }
        }
        
        public static string Report_Verdict {
            get {
                return ResourceManager.GetString("Report_Verdict", resourceCulture);
            }
        }
        
        public static string Restore {
            get {
                return ResourceManager.GetString("Restore", resourceCulture);
            }
        }
        
        public static string Restore_CannotRestoreFromTheSameDisk {
            get {
                return ResourceManager.GetString("Restore_CannotRestoreFromTheSameDisk", resourceCulture);
            }
        }
        
        public static string Restore_IsoUnsupported {
            get {
                return ResourceManager.GetString("Restore_IsoUnsupported", resourceCulture);
            }
        }
        
        public static string Restore_IsoUnsupported_Text {
            get {
                return ResourceManager.GetString("Restore_IsoUnsupported_Text", resourceCulture);
            }
        }
        
        public static string Restore_Select_File_To_Restore {
            get {
                return ResourceManager.GetString("Restore_Select_File_To_Restore", resourceCulture);
            }
        }
        
        public static string RestoreSourceIsDrive {
            get {
                return ResourceManager.GetString("RestoreSourceIsDrive", resourceCulture);
            }
        }
        
        public static string RestoreSplitFileExist {
            get {
                return ResourceManager.GetString("RestoreSplitFileExist", resourceCulture);
            }
        }
        
        public static string Resume {
            get {
                return ResourceManager.GetString("Resume", resourceCulture);
            }
        }
        
        public static string ResumeWithOnlineTarget {
            get {
                return ResourceManager.GetString("ResumeWithOnlineTarget", resourceCulture);
            }
        }
        
        public static string RunningSanitize {
            get {
                return ResourceManager.GetString("RunningSanitize", resourceCulture);
            }
        }
        
        public static string ScheduledShutdown {
            get {
                return ResourceManager.GetString("ScheduledShutdown", resourceCulture);
            }
        }
        
        public static string SeagateFarm_Capacity {
            get {
                return ResourceManager.GetString("SeagateFarm_Capacity", resourceCulture);
            }
        }
        
        public static string SeagateFarm_CapacityTooltip {
            get {
                return ResourceManager.GetString("SeagateFarm_CapacityTooltip", resourceCulture);
            }
        }
        
        public static string SeagateFarm_Consistent {
            get {
                return ResourceManager.GetString("SeagateFarm_Consistent", resourceCulture);
            }
        }
        
        public static string SeagateFarm_FarmColumn {
            get {
                return ResourceManager.GetString("SeagateFarm_FarmColumn", resourceCulture);
            }
        }
        
        public static string SeagateFarm_Firmware {
            get {
                return ResourceManager.GetString("SeagateFarm_Firmware", resourceCulture);
            }
        }
        
        public static string SeagateFarm_FirmwareTooltip {
            get {
                return ResourceManager.GetString("SeagateFarm_FirmwareTooltip", resourceCulture);
            }
        }
        
        public static string SeagateFarm_Hours {
            get {
                return ResourceManager.GetString("SeagateFarm_Hours", resourceCulture);
            }
        }
        
        public static string SeagateFarm_IdColumn {
            get {
                return ResourceManager.GetString("SeagateFarm_IdColumn", resourceCulture);
            }
        }
        
        public static string SeagateFarm_Match {
            get {
                return ResourceManager.GetString("SeagateFarm_Match", resourceCulture);
            }
        }
        
        public static string SeagateFarm_MatchTooltip {
            get {
                return ResourceManager.GetString("SeagateFarm_MatchTooltip", resourceCulture);
            }
        }
        
        public static string SeagateFarm_Mismatch {
            get {
                return ResourceManager.GetString("SeagateFarm_Mismatch", resourceCulture);
            }
        }
        
        public static string SeagateFarm_MismatchTooltip {
            get {
                return ResourceManager.GetString("SeagateFarm_MismatchTooltip", resourceCulture);
            }
        }
        
        public static string SeagateFarm_NotReported {
            get {
                return ResourceManager.GetString("SeagateFarm_NotReported", resourceCulture);
            }
        }
        
        public static string SeagateFarm_PowerCycles {
            get {
                return ResourceManager.GetString("SeagateFarm_PowerCycles", resourceCulture);
            }
        }
        
        public static string SeagateFarm_PowerCyclesTooltip {
            get {
                return ResourceManager.GetString("SeagateFarm_PowerCyclesTooltip", resourceCulture);
            }
        }
        
        public static string SeagateFarm_PowerOnHours {
            get {
                return ResourceManager.GetString("SeagateFarm_PowerOnHours", resourceCulture);
            }
        }
        
        public static string SeagateFarm_PowerOnHoursTooltip {
            get {
                return ResourceManager.GetString("SeagateFarm_PowerOnHoursTooltip", resourceCulture);
            }
        }
        
        public static string SeagateFarm_ResultColumn {
            get {
                return ResourceManager.GetString("SeagateFarm_ResultColumn", resourceCulture);
            }
        }
        
        public static string SeagateFarm_Sectors {
            get {
                return ResourceManager.GetString("SeagateFarm_Sectors", resourceCulture);
            }
        }
        
        public static string SeagateFarm_SerialTooltip {
            get {
                return ResourceManager.GetString("SeagateFarm_SerialTooltip", resourceCulture);
            }
        }
        
        public static string SeagateFarm_Summary {
            get {
                return ResourceManager.GetString("SeagateFarm_Summary", resourceCulture);
            }
        }
        
        public static string SeagateFarm_SummaryAllMatch {
            get {
                return ResourceManager.GetString("SeagateFarm_SummaryAllMatch", resourceCulture);
            }
        }
        
        public static string SeagateFarm_SummaryMismatch {
            get {
                return ResourceManager.GetString("SeagateFarm_SummaryMismatch", resourceCulture);
            }
        }
        
        public static string SeagateFarm_SummaryReportedMatch {
            get {
                return ResourceManager.GetString("SeagateFarm_SummaryReportedMatch", resourceCulture);
            }
        }
        
        public static string SeagateFarm_Title {
            get {
                return ResourceManager.GetString("SeagateFarm_Title", resourceCulture);
            }
        }
        
        public static string SeagateFarm_Verdict {
            get {
                return ResourceManager.GetString("SeagateFarm_Verdict", resourceCulture);
            }
        }
        
        public static string SectorCopy_Note {
            get {
                return ResourceManager.GetString("SectorCopy_Note", resourceCulture);
            }
        }
        
        public static string SectorCopy_Note_Dismiss_ToolTip {
            get {
                return ResourceManager.GetString("SectorCopy_Note_Dismiss_ToolTip", resourceCulture);
            }
        }
        
        public static string SecureEraseInfo_Caption {
            get {
                return ResourceManager.GetString("SecureEraseInfo_Caption", resourceCulture);
            }
        }
        
        public static string SecureEraseInfo_Intro {
            get {
                return ResourceManager.GetString("SecureEraseInfo_Intro", resourceCulture);
            }
        }
        
        public static string SecureEraseInfo_Step1 {
            get {
                return ResourceManager.GetString("SecureEraseInfo_Step1", resourceCulture);
            }
        }
        
        public static string SecureEraseInfo_Step2 {
            get {
                return ResourceManager.GetString("SecureEraseInfo_Step2", resourceCulture);
            }
        }
        
        public static string SecureEraseInfo_Step3 {
            get {
                return ResourceManager.GetString("SecureEraseInfo_Step3", resourceCulture);
            }
        }
        
        public static string SecureEraseInfo_Step4 {
            get {
                return ResourceManager.GetString("SecureEraseInfo_Step4", resourceCulture);
            }
        }
        
        public static string SecureEraseInfo_UnlockNote {
            get {
                return ResourceManager.GetString("SecureEraseInfo_UnlockNote", resourceCulture);
            }
        }
        
        public static string SecureEraseMode_Enhanced {
            get {
                return ResourceManager.GetString("SecureEraseMode_Enhanced", resourceCulture);
            }
        }
        
        public static string SecureEraseMode_Normal {
            get {
                return ResourceManager.GetString("SecureEraseMode_Normal", resourceCulture);
            }
        }
        
        public static string Send {
            get {
                return ResourceManager.GetString("Send", resourceCulture);
            }
        }
        
        public static string SerialNumber {
            get {
                return ResourceManager.GetString("SerialNumber", resourceCulture);
            }
        }
        
        public static string ShortId {
            get {
                return ResourceManager.GetString("ShortId", resourceCulture);
            }
        }
        
        public static string ShowEraseOptions {
            get {
                return ResourceManager.GetString("ShowEraseOptions", resourceCulture);
            }
        }
        
        public static string ShowImageOptions {
            get {
                return ResourceManager.GetString("ShowImageOptions", resourceCulture);
            }
        }
        
        public static string ShutdownTimerMessage {
            get {
                return ResourceManager.GetString("ShutdownTimerMessage", resourceCulture);
            }
        }
        
        public static string Sidebar_Dashboard {
            get {
                return ResourceManager.GetString("Sidebar_Dashboard", resourceCulture);
            }
        }
        
        public static string Sidebar_LeaveFeedback {
            get {
                return ResourceManager.GetString("Sidebar_LeaveFeedback", resourceCulture);
            }
        }
        
        public static string Size {
            get {
                return ResourceManager.GetString("Size", resourceCulture);
            }
        }
        
        public static string Smart_HealthLogTitle {
            get {
                return ResourceManager.GetString("Smart_HealthLogTitle", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_BelowThreshold {
            get {
                return ResourceManager.GetString("Smart_HealthReason_BelowThreshold", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_BelowThresholdTooltip {
            get {
                return ResourceManager.GetString("Smart_HealthReason_BelowThresholdTooltip", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_Disabled {
            get {
                return ResourceManager.GetString("Smart_HealthReason_Disabled", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_DisabledTooltip {
            get {
                return ResourceManager.GetString("Smart_HealthReason_DisabledTooltip", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_HiddenByBridge {
            get {
                return ResourceManager.GetString("Smart_HealthReason_HiddenByBridge", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_HiddenByBridgeTooltip {
            get {
                return ResourceManager.GetString("Smart_HealthReason_HiddenByBridgeTooltip", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_RawValue {
            get {
                return ResourceManager.GetString("Smart_HealthReason_RawValue", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_RawValueTooltip {
            get {
                return ResourceManager.GetString("Smart_HealthReason_RawValueTooltip", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_SelfTestFailed {
            get {
                return ResourceManager.GetString("Smart_HealthReason_SelfTestFailed", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_SelfTestFailedTooltip {
            get {
                return ResourceManager.GetString("Smart_HealthReason_SelfTestFailedTooltip", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_StatusFailed {
            get {
                return ResourceManager.GetString("Smart_HealthReason_StatusFailed", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_StatusFailedTooltip {
            get {
                return ResourceManager.GetString("Smart_HealthReason_StatusFailedTooltip", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_TemperatureOverLimit {
            get {
                return ResourceManager.GetString("Smart_HealthReason_TemperatureOverLimit", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_TemperatureOverLimitHistory {
            get {
                return ResourceManager.GetString("Smart_HealthReason_TemperatureOverLimitHistory", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_TemperatureOverLimitHistoryTooltip {
            get {
                return ResourceManager.GetString("Smart_HealthReason_TemperatureOverLimitHistoryTooltip", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_TemperatureOverLimitTooltip {
            get {
                return ResourceManager.GetString("Smart_HealthReason_TemperatureOverLimitTooltip", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_Unreadable {
            get {
                return ResourceManager.GetString("Smart_HealthReason_Unreadable", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_UnreadableTooltip {
            get {
                return ResourceManager.GetString("Smart_HealthReason_UnreadableTooltip", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_Unsupported {
            get {
                return ResourceManager.GetString("Smart_HealthReason_Unsupported", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_UnsupportedTooltip {
            get {
                return ResourceManager.GetString("Smart_HealthReason_UnsupportedTooltip", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_WorstBelowThreshold {
            get {
                return ResourceManager.GetString("Smart_HealthReason_WorstBelowThreshold", resourceCulture);
            }
        }
        
        public static string Smart_HealthReason_WorstBelowThresholdTooltip {
            get {
                return ResourceManager.GetString("Smart_HealthReason_WorstBelowThresholdTooltip", resourceCulture);
            }
        }
        
        public static string Smart_Id {
            get {
                return ResourceManager.GetString("Smart_Id", resourceCulture);
            }
        }
        
        public static string Smart_Name {
            get {
                return ResourceManager.GetString("Smart_Name", resourceCulture);
            }
        }
        
        public static string Smart_Normalized {
            get {
                return ResourceManager.GetString("Smart_Normalized", resourceCulture);
            }
        }
        
        public static string Smart_RawValue {
            get {
                return ResourceManager.GetString("Smart_RawValue", resourceCulture);
            }
        }
        
        public static string Smart_Status {
            get {
                return ResourceManager.GetString("Smart_Status", resourceCulture);
            }
        }
        
        public static string Smart_StatusFailed {
            get {
                return ResourceManager.GetString("Smart_StatusFailed", resourceCulture);
            }
        }
        
        public static string Smart_StatusOk {
            get {
                return ResourceManager.GetString("Smart_StatusOk", resourceCulture);
            }
        }
        
        public static string Smart_Threshold {
            get {
                return ResourceManager.GetString("Smart_Threshold", resourceCulture);
            }
        }
        
        public static string Smart_Title {
            get {
                return ResourceManager.GetString("Smart_Title", resourceCulture);
            }
        }
        
        public static string Smart_Value {
            get {
                return ResourceManager.GetString("Smart_Value", resourceCulture);
            }
        }
        
        public static string Smart_Worst {
            get {
                return ResourceManager.GetString("Smart_Worst", resourceCulture);
            }
        }
        
        public static string Source {
            get {
                return ResourceManager.GetString("Source", resourceCulture);
            }
        }
        
        public static string SourceClone_ToolTip {
            get {
                return ResourceManager.GetString("SourceClone_ToolTip", resourceCulture);
            }
        }
        
        public static string SourceRestore_ToolTip {
            get {
                return ResourceManager.GetString("SourceRestore_ToolTip", resourceCulture);
            }
        }
        
        public static string Specify_Hash_Value {
            get {
                return ResourceManager.GetString("Specify_Hash_Value", resourceCulture);
            }
        }
        
        public static string Specify_Source_Value {
            get {
                return ResourceManager.GetString("Specify_Source_Value", resourceCulture);
            }
        }
        
        public static string Specify_Target_Value {
            get {
                return ResourceManager.GetString("Specify_Target_Value", resourceCulture);
            }
        }
        
        public static string Speed {
            get {
                return ResourceManager.GetString("Speed", resourceCulture);
            }
        }
        
        public static string Started {
            get {
                return ResourceManager.GetString("Started", resourceCulture);
            }
        }
        
        public static string Stats {
            get {
                return ResourceManager.GetString("Stats", resourceCulture);
            }
        }
        
        public static string Stats_Copied {
            get {
                return ResourceManager.GetString("Stats_Copied", resourceCulture);
            }
        }
        
        public static string Stats_End_Offset {
            get {
                return ResourceManager.GetString("Stats_End_Offset", resourceCulture);
            }
        }
        
        public static string Stats_EraseCheck {
            get {
                return ResourceManager.GetString("Stats_EraseCheck", resourceCulture);
            }
        }
        
        public static string Stats_Erased {
            get {
                return ResourceManager.GetString("Stats_Erased", resourceCulture);
            }
        }
        
        public static string Stats_PassProgress {
            get {
                return ResourceManager.GetString("Stats_PassProgress", resourceCulture);
            }
        }
        
        public static string Stats_Range {
            get {
                return ResourceManager.GetString("Stats_Range", resourceCulture);
            }
        }
        
        public static string Stats_Restored {
            get {
                return ResourceManager.GetString("Stats_Restored", resourceCulture);
            }
        }
        
        public static string Stats_Start_Offset {
            get {
                return ResourceManager.GetString("Stats_Start_Offset", resourceCulture);
            }
        }
        
        public static string Stats_Time_Left_Over {
            get {
                return ResourceManager.GetString("Stats_Time_Left_Over", resourceCulture);
            }
        }
        
        public static string Stats_Unplug_Boot_Drive_Clone {
            get {
                return ResourceManager.GetString("Stats_Unplug_Boot_Drive_Clone", resourceCulture);
            }
        }
        
        public static string SystemID {
            get {
                return ResourceManager.GetString("SystemID", resourceCulture);
            }
        }
        
        public static string Target {
            get {
                return ResourceManager.GetString("Target", resourceCulture);
            }
        }
        
        public static string TargetClone_ToolTip {
            get {
                return ResourceManager.GetString("TargetClone_ToolTip", resourceCulture);
            }
        }
        
        public static string TargetDeviceContainsData {
            get {
                return ResourceManager.GetString("TargetDeviceContainsData", resourceCulture);
            }
        }
        
        public static string TargetRestore_ToolTip {
            get {
                return ResourceManager.GetString("TargetRestore_ToolTip", resourceCulture);
            }
        }
        
        public static string Task {
            get {
                return ResourceManager.GetString("Task", resourceCulture);
            }
        }
        
        public static string TasksCompleted {
            get {
                return ResourceManager.GetString("TasksCompleted", resourceCulture);
            }
        }
        
        public static string Telemetry_Failure_CantReachHost {
            get {
                return ResourceManager.GetString("Telemetry_Failure_CantReachHost", resourceCulture);
            }
        }
        
        public static string Telemetry_Failure_CantSend_Error {
            get {
                return ResourceManager.GetString("Telemetry_Failure_CantSend_Error", resourceCulture);
            }
        }
        
        public static string Telemetry_Failure_CantSend_HttpCode {
            get {
                return ResourceManager.GetString("Telemetry_Failure_CantSend_HttpCode", resourceCulture);
            }
        }
        
        public static string Time {
            get {
                return ResourceManager.GetString("Time", resourceCulture);
            }
        }
        
        public static string UI_FeedbackTimer {
            get {
                return ResourceManager.GetString("UI_FeedbackTimer", resourceCulture);
            }
        }
        
        public static string Unmount_Target_Device_Error {
            get {
                return ResourceManager.GetString("Unmount_Target_Device_Error", resourceCulture);
            }
        }
        
        public static string UnplugBootDriveClone {
            get {
                return ResourceManager.GetString("UnplugBootDriveClone", resourceCulture);
            }
        }
        
        public static string UpdateAvailableText {
            get {
                return ResourceManager.GetString("UpdateAvailableText", resourceCulture);
            }
        }
        
        public static string UpdateErrorTextRunningProcesses {
            get {
                return ResourceManager.GetString("UpdateErrorTextRunningProcesses", resourceCulture);
            }
        }
        
        public static string URI_Backslashes_NotValid {
            get {
                return ResourceManager.GetString("URI_Backslashes_NotValid", resourceCulture);
            }
        }
        
        public static string WinPE_DriveLettersNote_Short {
            get {
                return ResourceManager.GetString("WinPE_DriveLettersNote_Short", resourceCulture);
            }
        }
        
        public static string WinPE_DriveLettersNote_Text {
            get {
                return ResourceManager.GetString("WinPE_DriveLettersNote_Text", resourceCulture);
            }
        }
        
        public static string WinPE_Feedback_LogsSaved {
            get {
                return ResourceManager.GetString("WinPE_Feedback_LogsSaved", resourceCulture);
            }
        }
        
        public static string WinPE_Feedback_LogsSavedTitle {
            get {
                return ResourceManager.GetString("WinPE_Feedback_LogsSavedTitle", resourceCulture);
            }
        }
        
        public static string WinPE_HealthStatusHelp {
            get {
                return ResourceManager.GetString("WinPE_HealthStatusHelp", resourceCulture);
            }
        }
        
        public static string WinPE_ReadWriteErrorHelp {
            get {
                return ResourceManager.GetString("WinPE_ReadWriteErrorHelp", resourceCulture);
            }
        }
        
        public static string WinPE_Shutdown {
            get {
                return ResourceManager.GetString("WinPE_Shutdown", resourceCulture);
            }
        }
        
        public static string WinPeInfo_About {
            get {
                return ResourceManager.GetString("WinPeInfo_About", resourceCulture);
            }
        }
        
        public static string WinPeInfo_AboutHeader {
            get {
                return ResourceManager.GetString("WinPeInfo_AboutHeader", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Adapter_25 {
            get {
                return ResourceManager.GetString("WinPeInfo_Adapter_25", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Adapter_35 {
            get {
                return ResourceManager.GetString("WinPeInfo_Adapter_35", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Adapter_M2Nvme {
            get {
                return ResourceManager.GetString("WinPeInfo_Adapter_M2Nvme", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Adapter_M2Sata {
            get {
                return ResourceManager.GetString("WinPeInfo_Adapter_M2Sata", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Adapter_MSata {
            get {
                return ResourceManager.GetString("WinPeInfo_Adapter_MSata", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Adapter_U2 {
            get {
                return ResourceManager.GetString("WinPeInfo_Adapter_U2", resourceCulture);
            }
        }
        
        public static string WinPeInfo_AdapterAbout {
            get {
                return ResourceManager.GetString("WinPeInfo_AdapterAbout", resourceCulture);
            }
        }
        
        public static string WinPeInfo_AdapterAboutHeader {
            get {
                return ResourceManager.GetString("WinPeInfo_AdapterAboutHeader", resourceCulture);
            }
        }
        
        public static string WinPeInfo_AdapterBestWhenNvme {
            get {
                return ResourceManager.GetString("WinPeInfo_AdapterBestWhenNvme", resourceCulture);
            }
        }
        
        public static string WinPeInfo_AdapterBestWhenSata {
            get {
                return ResourceManager.GetString("WinPeInfo_AdapterBestWhenSata", resourceCulture);
            }
        }
        
        public static string WinPeInfo_AdapterHeader {
            get {
                return ResourceManager.GetString("WinPeInfo_AdapterHeader", resourceCulture);
            }
        }
        
        public static string WinPeInfo_AdapterKeepNvme {
            get {
                return ResourceManager.GetString("WinPeInfo_AdapterKeepNvme", resourceCulture);
            }
        }
        
        public static string WinPeInfo_AdapterKeepSata {
            get {
                return ResourceManager.GetString("WinPeInfo_AdapterKeepSata", resourceCulture);
            }
        }
        
        public static string WinPeInfo_AdapterYouNeed {
            get {
                return ResourceManager.GetString("WinPeInfo_AdapterYouNeed", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Caption {
            get {
                return ResourceManager.GetString("WinPeInfo_Caption", resourceCulture);
            }
        }
        
        public static string WinPeInfo_CaptionDirect {
            get {
                return ResourceManager.GetString("WinPeInfo_CaptionDirect", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Close {
            get {
                return ResourceManager.GetString("WinPeInfo_Close", resourceCulture);
            }
        }
        
        public static string WinPeInfo_DirectBestWhen {
            get {
                return ResourceManager.GetString("WinPeInfo_DirectBestWhen", resourceCulture);
            }
        }
        
        public static string WinPeInfo_DirectHeader {
            get {
                return ResourceManager.GetString("WinPeInfo_DirectHeader", resourceCulture);
            }
        }
        
        public static string WinPeInfo_DirectYouNeed {
            get {
                return ResourceManager.GetString("WinPeInfo_DirectYouNeed", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Drive_25 {
            get {
                return ResourceManager.GetString("WinPeInfo_Drive_25", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Drive_35 {
            get {
                return ResourceManager.GetString("WinPeInfo_Drive_35", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Drive_M2Nvme {
            get {
                return ResourceManager.GetString("WinPeInfo_Drive_M2Nvme", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Drive_M2Sata {
            get {
                return ResourceManager.GetString("WinPeInfo_Drive_M2Sata", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Drive_MSata {
            get {
                return ResourceManager.GetString("WinPeInfo_Drive_MSata", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Drive_U2 {
            get {
                return ResourceManager.GetString("WinPeInfo_Drive_U2", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Option1 {
            get {
                return ResourceManager.GetString("WinPeInfo_Option1", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Option2 {
            get {
                return ResourceManager.GetString("WinPeInfo_Option2", resourceCulture);
            }
        }
        
        public static string WinPeInfo_ReasonDirect {
            get {
                return ResourceManager.GetString("WinPeInfo_ReasonDirect", resourceCulture);
            }
        }
        
        public static string WinPeInfo_ReasonWithCommand {
            get {
                return ResourceManager.GetString("WinPeInfo_ReasonWithCommand", resourceCulture);
            }
        }
        
        public static string WinPeInfo_ReasonWithCommandOneWay {
            get {
                return ResourceManager.GetString("WinPeInfo_ReasonWithCommandOneWay", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Step_Boot {
            get {
                return ResourceManager.GetString("WinPeInfo_Step_Boot", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Step_ConnectDirectly {
            get {
                return ResourceManager.GetString("WinPeInfo_Step_ConnectDirectly", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Step_Download {
            get {
                return ResourceManager.GetString("WinPeInfo_Step_Download", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Step_DownloadLink {
            get {
                return ResourceManager.GetString("WinPeInfo_Step_DownloadLink", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Step_Erase {
            get {
                return ResourceManager.GetString("WinPeInfo_Step_Erase", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Step_OpenRestore {
            get {
                return ResourceManager.GetString("WinPeInfo_Step_OpenRestore", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Step_PlugUsb {
            get {
                return ResourceManager.GetString("WinPeInfo_Step_PlugUsb", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Step_SetSource {
            get {
                return ResourceManager.GetString("WinPeInfo_Step_SetSource", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Step_SetTarget {
            get {
                return ResourceManager.GetString("WinPeInfo_Step_SetTarget", resourceCulture);
            }
        }
        
        public static string WinPeInfo_Step_Start {
            get {
                return ResourceManager.GetString("WinPeInfo_Step_Start", resourceCulture);
            }
        }
        
        public static string WinPeInfo_StepsHeader {
            get {
                return ResourceManager.GetString("WinPeInfo_StepsHeader", resourceCulture);
            }
        }
        
        public static string WinPeInfo_VendorToolAbout {
            get {
                return ResourceManager.GetString("WinPeInfo_VendorToolAbout", resourceCulture);
            }
        }
        
        public static string WinPeInfo_VendorToolBestWhen {
            get {
                return ResourceManager.GetString("WinPeInfo_VendorToolBestWhen", resourceCulture);
            }
        }
        
        public static string WinPeInfo_VendorToolHeader {
            get {
                return ResourceManager.GetString("WinPeInfo_VendorToolHeader", resourceCulture);
            }
        }
        
        public static string WinPeInfo_VendorToolKeepSecure {
            get {
                return ResourceManager.GetString("WinPeInfo_VendorToolKeepSecure", resourceCulture);
            }
        }
        
        public static string WinPeInfo_VendorToolKeepSupport {
            get {
                return ResourceManager.GetString("WinPeInfo_VendorToolKeepSupport", resourceCulture);
            }
        }
        
        public static string WinPeInfo_VendorToolStep_Download {
            get {
                return ResourceManager.GetString("WinPeInfo_VendorToolStep_Download", resourceCulture);
            }
        }
        
        public static string WinPeInfo_VendorToolStep_Erase {
            get {
                return ResourceManager.GetString("WinPeInfo_VendorToolStep_Erase", resourceCulture);
            }
        }
        
        public static string WinPeInfo_VendorToolStep_Model {
            get {
                return ResourceManager.GetString("WinPeInfo_VendorToolStep_Model", resourceCulture);
            }
        }
        
        public static string WinPeInfo_VendorToolStep_Website {
            get {
                return ResourceManager.GetString("WinPeInfo_VendorToolStep_Website", resourceCulture);
            }
        }
        
        public static string WinPeInfo_VendorToolYouNeed {
            get {
                return ResourceManager.GetString("WinPeInfo_VendorToolYouNeed", resourceCulture);
            }
        }
        
        public static string WinPeInfo_WinPeBestWhenNvme {
            get {
                return ResourceManager.GetString("WinPeInfo_WinPeBestWhenNvme", resourceCulture);
            }
        }
        
        public static string WinPeInfo_WinPeBestWhenSata {
            get {
                return ResourceManager.GetString("WinPeInfo_WinPeBestWhenSata", resourceCulture);
            }
        }
        
        public static string WinPeInfo_WinPeYouNeed {
            get {
                return ResourceManager.GetString("WinPeInfo_WinPeYouNeed", resourceCulture);
            }
        }
        
        public static string Write {
            get {
                return ResourceManager.GetString("Write", resourceCulture);
            }
        }
        
        public static string WriteSpeed {
            get {
                return ResourceManager.GetString("WriteSpeed", resourceCulture);
            }
        }
        
        public static string ZipFileCorruptedReadError {
            get {
                return ResourceManager.GetString("ZipFileCorruptedReadError", resourceCulture);
            }
        }
        
        public static string ZipFileCorruptedReadErrorParam {
            get {
                return ResourceManager.GetString("ZipFileCorruptedReadErrorParam", resourceCulture);
            }
        }
        
        public static string ZstdFileCorruptedReadError {
            get {
                return ResourceManager.GetString("ZstdFileCorruptedReadError", resourceCulture);
            }
        }
    }
}
