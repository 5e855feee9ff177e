namespace SelmeZa.Common.Properties {
    public partial class StringConstants {
        
        public static string Erase_SignatureAreaTooSmall {
            get {
                return ResourceManager.GetString("Erase_SignatureAreaTooSmall", resourceCulture);
            }
        }
        
        public static string Erase_SignatureCheckNotRun {
            get {
                return ResourceManager.GetString("Erase_SignatureCheckNotRun", resourceCulture);
            }
        }
        
        public static string Erase_SignatureStep {
            get {
                return ResourceManager.GetString("Erase_SignatureStep", resourceCulture);
            }
        }
        
        public static string Erase_SignatureWriteDeviceGone {
            get {
                return ResourceManager.GetString("Erase_SignatureWriteDeviceGone", resourceCulture);
            }
        }
        
        public static string Erase_VerificationFailed {
            get {
                return ResourceManager.GetString("Erase_VerificationFailed", resourceCulture);
            }
        }
        
        public static string Erase_VerificationReadFailed {
            get {
                return ResourceManager.GetString("Erase_VerificationReadFailed", resourceCulture);
            }
        }
        
        public static string Erase_VerifyingSignature {
            get {
                return ResourceManager.GetString("Erase_VerifyingSignature", resourceCulture);
            }
        }
        
        public static string Erase_WritingSignature {
            get {
                return ResourceManager.GetString("Erase_WritingSignature", resourceCulture);
            }
        }
        
        public static string EraseCheck_Failed {
            get {
                return ResourceManager.GetString("EraseCheck_Failed", resourceCulture);
            }
        }
        
        public static string EraseCheck_FailedCount {
            get {
                return ResourceManager.GetString("EraseCheck_FailedCount", resourceCulture);
            }
        }
        
        public static string EraseCheck_InfoTooltip {
            get {
                return ResourceManager.GetString("EraseCheck_InfoTooltip", resourceCulture);
            }
        }
        
        public static string EraseCheck_NotChecked {
            get {
                return ResourceManager.GetString("EraseCheck_NotChecked", resourceCulture);
            }
        }
        
        public static string EraseCheck_Passed {
            get {
                return ResourceManager.GetString("EraseCheck_Passed", resourceCulture);
            }
        }
        
        public static string EraseMode_BlockErase {
            get {
                return ResourceManager.GetString("EraseMode_BlockErase", resourceCulture);
            }
        }
        
        public static string EraseMode_Chip_HowToUnlock {
            get {
                return ResourceManager.GetString("EraseMode_Chip_HowToUnlock", resourceCulture);
            }
        }
        
        public static string EraseMode_CryptoErase {
            get {
                return ResourceManager.GetString("EraseMode_CryptoErase", resourceCulture);
            }
        }
        
        public static string EraseMode_CryptographicErase {
            get {
                return ResourceManager.GetString("EraseMode_CryptographicErase", resourceCulture);
            }
        }
        
        public static string EraseMode_CryptoScramble {
            get {
                return ResourceManager.GetString("EraseMode_CryptoScramble", resourceCulture);
            }
        }
        
        public static string EraseMode_Desc_CryptographicErase {
            get {
                return ResourceManager.GetString("EraseMode_Desc_CryptographicErase", resourceCulture);
            }
        }
        
        public static string EraseMode_Desc_EnhancedErase {
            get {
                return ResourceManager.GetString("EraseMode_Desc_EnhancedErase", resourceCulture);
            }
        }
        
        public static string EraseMode_Desc_NormalErase {
            get {
                return ResourceManager.GetString("EraseMode_Desc_NormalErase", resourceCulture);
            }
        }
        
        public static string EraseMode_Desc_SanitizeBlock {
            get {
                return ResourceManager.GetString("EraseMode_Desc_SanitizeBlock", resourceCulture);
            }
        }
        
        public static string EraseMode_Desc_SanitizeBlockSata {
            get {
                return ResourceManager.GetString("EraseMode_Desc_SanitizeBlockSata", resourceCulture);
            }
        }
        
        public static string EraseMode_Desc_SanitizeCrypto {
            get {
                return ResourceManager.GetString("EraseMode_Desc_SanitizeCrypto", resourceCulture);
            }
        }
        
        public static string EraseMode_Desc_SanitizeCryptoSata {
            get {
                return ResourceManager.GetString("EraseMode_Desc_SanitizeCryptoSata", resourceCulture);
            }
        }
        
        public static string EraseMode_Desc_SanitizeOverwrite {
            get {
                return ResourceManager.GetString("EraseMode_Desc_SanitizeOverwrite", resourceCulture);
            }
        }
        
        public static string EraseMode_Desc_SanitizeOverwriteSata {
            get {
                return ResourceManager.GetString("EraseMode_Desc_SanitizeOverwriteSata", resourceCulture);
            }
        }
        
        public static string EraseMode_Desc_UserDataErase {
            get {
                return ResourceManager.GetString("EraseMode_Desc_UserDataErase", resourceCulture);
            }
        }
        
        public static string EraseMode_FormatNvm {
            get {
                return ResourceManager.GetString("EraseMode_FormatNvm", resourceCulture);
            }
        }
        
        public static string EraseMode_FormatNvmWarning {
            get {
                return ResourceManager.GetString("EraseMode_FormatNvmWarning", resourceCulture);
            }
        }
        
        public static string EraseMode_FormatNvmWarningDetails {
            get {
                return ResourceManager.GetString("EraseMode_FormatNvmWarningDetails", resourceCulture);
            }
        }
        
        public static string EraseMode_FoundRunning {
            get {
                return ResourceManager.GetString("EraseMode_FoundRunning", resourceCulture);
            }
        }
        
        public static string EraseMode_FoundRunning_FinishedHint {
            get {
                return ResourceManager.GetString("EraseMode_FoundRunning_FinishedHint", resourceCulture);
            }
        }
        
        public static string EraseMode_FoundRunning_Hint {
            get {
                return ResourceManager.GetString("EraseMode_FoundRunning_Hint", resourceCulture);
            }
        }
        
        public static string EraseMode_LearnMore {
            get {
                return ResourceManager.GetString("EraseMode_LearnMore", resourceCulture);
            }
        }

        public static string EraseMode_Note_FormatNvm {
            get {
                return ResourceManager.GetString("EraseMode_Note_FormatNvm", resourceCulture);
            }
        }
        
        public static string EraseMode_Note_Overwrite {
            get {
                return ResourceManager.GetString("EraseMode_Note_Overwrite", resourceCulture);
            }
        }
        
        public static string EraseMode_Note_Sanitize {
            get {
                return ResourceManager.GetString("EraseMode_Note_Sanitize", resourceCulture);
            }
        }
        
        public static string EraseMode_Note_SanitizeSata {
            get {
                return ResourceManager.GetString("EraseMode_Note_SanitizeSata", resourceCulture);
            }
        }
        
        public static string EraseMode_Note_SecureErase {
            get {
                return ResourceManager.GetString("EraseMode_Note_SecureErase", resourceCulture);
            }
        }
        
        public static string EraseMode_Overwrite {
            get {
                return ResourceManager.GetString("EraseMode_Overwrite", resourceCulture);
            }
        }
        
        public static string EraseMode_Placeholder {
            get {
                return ResourceManager.GetString("EraseMode_Placeholder", resourceCulture);
            }
        }

        public static string EraseMode_Sanitize {
            get {
                return ResourceManager.GetString("EraseMode_Sanitize", resourceCulture);
            }
        }
        
        public static string EraseMode_SanitizeWarning {
            get {
                return ResourceManager.GetString("EraseMode_SanitizeWarning", resourceCulture);
            }
        }
        
        public static string EraseMode_SanitizeWarningDetails {
            get {
                return ResourceManager.GetString("EraseMode_SanitizeWarningDetails", resourceCulture);
            }
        }
        
        public static string EraseMode_SanitizeWarningDetailsSata {
            get {
                return ResourceManager.GetString("EraseMode_SanitizeWarningDetailsSata", resourceCulture);
            }
        }
        
        public static string EraseMode_SanitizeWarningSata {
            get {
                return ResourceManager.GetString("EraseMode_SanitizeWarningSata", resourceCulture);
            }
        }
        
        public static string EraseMode_SecureErase {
            get {
                return ResourceManager.GetString("EraseMode_SecureErase", resourceCulture);
            }
        }
        
        public static string EraseMode_SecureEraseStopWarning {
            get {
                return ResourceManager.GetString("EraseMode_SecureEraseStopWarning", resourceCulture);
            }
        }
        
        public static string EraseMode_SecureEraseStopWarningDetails {
            get {
                return ResourceManager.GetString("EraseMode_SecureEraseStopWarningDetails", resourceCulture);
            }
        }
        
        public static string EraseMode_SecureEraseTab {
            get {
                return ResourceManager.GetString("EraseMode_SecureEraseTab", resourceCulture);
            }
        }
        
        public static string EraseMode_SecureEraseWarning {
            get {
                return ResourceManager.GetString("EraseMode_SecureEraseWarning", resourceCulture);
            }
        }
        
        public static string EraseMode_Status_UsbBlocks {
            get {
                return ResourceManager.GetString("EraseMode_Status_UsbBlocks", resourceCulture);
            }
        }
        
        public static string EraseMode_Status_WindowsBlocks {
            get {
                return ResourceManager.GetString("EraseMode_Status_WindowsBlocks", resourceCulture);
            }
        }
        
        public static string EraseMode_Status_WindowsBlocksLink {
            get {
                return ResourceManager.GetString("EraseMode_Status_WindowsBlocksLink", resourceCulture);
            }
        }
        
        public static string EraseMode_Status_WindowsBlocksOneWay {
            get {
                return ResourceManager.GetString("EraseMode_Status_WindowsBlocksOneWay", resourceCulture);
            }
        }
        
        public static string EraseMode_Title {
            get {
                return ResourceManager.GetString("EraseMode_Title", resourceCulture);
            }
        }
        
        public static string EraseMode_Unavailable_BlockedByAdapterHint {
            get {
                return ResourceManager.GetString("EraseMode_Unavailable_BlockedByAdapterHint", resourceCulture);
            }
        }
        
        public static string EraseMode_Unavailable_BlockedByUsb {
            get {
                return ResourceManager.GetString("EraseMode_Unavailable_BlockedByUsb", resourceCulture);
            }
        }
        
        public static string EraseMode_Unavailable_NotSupported {
            get {
                return ResourceManager.GetString("EraseMode_Unavailable_NotSupported", resourceCulture);
            }
        }
        
        public static string EraseMode_Unavailable_NotSupportedHint {
            get {
                return ResourceManager.GetString("EraseMode_Unavailable_NotSupportedHint", resourceCulture);
            }
        }
        
        public static string EraseMode_Unavailable_NotSupportedThroughAdapterHint {
            get {
                return ResourceManager.GetString("EraseMode_Unavailable_NotSupportedThroughAdapterHint", resourceCulture);
            }
        }
        
        public static string EraseMode_Unavailable_Unknown {
            get {
                return ResourceManager.GetString("EraseMode_Unavailable_Unknown", resourceCulture);
            }
        }
        
        public static string EraseMode_Unavailable_UnreadableHint {
            get {
                return ResourceManager.GetString("EraseMode_Unavailable_UnreadableHint", resourceCulture);
            }
        }
        
        public static string EraseMode_UserDataErase {
            get {
                return ResourceManager.GetString("EraseMode_UserDataErase", resourceCulture);
            }
        }
        
        public static string EraseModeLabel {
            get {
                return ResourceManager.GetString("EraseModeLabel", resourceCulture);
            }
        }
        
        public static string EraseModeLine {
            get {
                return ResourceManager.GetString("EraseModeLine", resourceCulture);
            }
        }
        
        public static string EraseOptions_RangeWholeDrive {
            get {
                return ResourceManager.GetString("EraseOptions_RangeWholeDrive", resourceCulture);
            }
        }
        
        public static string ErasePass_Error_Empty {
            get {
                return ResourceManager.GetString("ErasePass_Error_Empty", resourceCulture);
            }
        }
        
        public static string ErasePass_Error_NotHex {
            get {
                return ResourceManager.GetString("ErasePass_Error_NotHex", resourceCulture);
            }
        }
        
        public static string ErasePass_Error_OddLength {
            get {
                return ResourceManager.GetString("ErasePass_Error_OddLength", resourceCulture);
            }
        }
        
        public static string ErasePass_Error_TooLong {
            get {
                return ResourceManager.GetString("ErasePass_Error_TooLong", resourceCulture);
            }
        }
        
        public static string ErasePass_FixedByteOverwrite {
            get {
                return ResourceManager.GetString("ErasePass_FixedByteOverwrite", resourceCulture);
            }
        }
        
        public static string ErasePass_Random {
            get {
                return ResourceManager.GetString("ErasePass_Random", resourceCulture);
            }
        }
        
        public static string ErasePass_RandomByte {
            get {
                return ResourceManager.GetString("ErasePass_RandomByte", resourceCulture);
            }
        }
        
        public static string ErasePass_RandomData {
            get {
                return ResourceManager.GetString("ErasePass_RandomData", resourceCulture);
            }
        }
        
        public static string ErasePass_RandomTooltip {
            get {
                return ResourceManager.GetString("ErasePass_RandomTooltip", resourceCulture);
            }
        }
        
        public static string ErasePass_Verify {
            get {
                return ResourceManager.GetString("ErasePass_Verify", resourceCulture);
            }
        }
        
        public static string ErasePass_VerifyTooltip {
            get {
                return ResourceManager.GetString("ErasePass_VerifyTooltip", resourceCulture);
            }
        }
        
        public static string ErasePasses_AddPass {
            get {
                return ResourceManager.GetString("ErasePasses_AddPass", resourceCulture);
            }
        }
        
        public static string ErasePasses_CountFormat {
            get {
                return ResourceManager.GetString("ErasePasses_CountFormat", resourceCulture);
            }
        }
        
        public static string ErasePasses_CountOne {
            get {
                return ResourceManager.GetString("ErasePasses_CountOne", resourceCulture);
            }
        }
        
        public static string ErasePasses_Method {
            get {
                return ResourceManager.GetString("ErasePasses_Method", resourceCulture);
            }
        }
        
        public static string ErasePasses_PassHeader {
            get {
                return ResourceManager.GetString("ErasePasses_PassHeader", resourceCulture);
            }
        }
        
        public static string ErasePasses_Pattern {
            get {
                return ResourceManager.GetString("ErasePasses_Pattern", resourceCulture);
            }
        }
        
        public static string ErasePasses_PatternHeader {
            get {
                return ResourceManager.GetString("ErasePasses_PatternHeader", resourceCulture);
            }
        }
        
        public static string ErasePasses_PatternHint {
            get {
                return ResourceManager.GetString("ErasePasses_PatternHint", resourceCulture);
            }
        }
        
        public static string ErasePasses_Remove {
            get {
                return ResourceManager.GetString("ErasePasses_Remove", resourceCulture);
            }
        }
        
        public static string ErasePasses_Reorder {
            get {
                return ResourceManager.GetString("ErasePasses_Reorder", resourceCulture);
            }
        }
        
        public static string ErasePassMode_Single {
            get {
                return ResourceManager.GetString("ErasePassMode_Single", resourceCulture);
            }
        }
        
        public static string ErasePassMode_Single_Subtitle {
            get {
                return ResourceManager.GetString("ErasePassMode_Single_Subtitle", resourceCulture);
            }
        }
        
        public static string ErasePatternToLong {
            get {
                return ResourceManager.GetString("ErasePatternToLong", resourceCulture);
            }
        }
        
        public static string ErasePreset_Custom {
            get {
                return ResourceManager.GetString("ErasePreset_Custom", resourceCulture);
            }
        }
        
        public static string ErasePreset_Custom_Subtitle {
            get {
                return ResourceManager.GetString("ErasePreset_Custom_Subtitle", resourceCulture);
            }
        }
        
        public static string ErasePreset_Dod {
            get {
                return ResourceManager.GetString("ErasePreset_Dod", resourceCulture);
            }
        }
        
        public static string ErasePreset_Dod_Subtitle {
            get {
                return ResourceManager.GetString("ErasePreset_Dod_Subtitle", resourceCulture);
            }
        }
        
        public static string EraseProgress_FormatNvmPauseHint {
            get {
                return ResourceManager.GetString("EraseProgress_FormatNvmPauseHint", resourceCulture);
            }
        }
        
        public static string EraseProgress_FormattingPauseHint {
            get {
                return ResourceManager.GetString("EraseProgress_FormattingPauseHint", resourceCulture);
            }
        }
        
        public static string EraseProgress_SanitizePauseHint {
            get {
                return ResourceManager.GetString("EraseProgress_SanitizePauseHint", resourceCulture);
            }
        }
        
        public static string EraseProgress_SecureEraseStopUnavailableHint {
            get {
                return ResourceManager.GetString("EraseProgress_SecureEraseStopUnavailableHint", resourceCulture);
            }
        }
        
        public static string EraseRange_FormatNvm {
            get {
                return ResourceManager.GetString("EraseRange_FormatNvm", resourceCulture);
            }
        }
        
        public static string EraseRange_SanitizeNvme {
            get {
                return ResourceManager.GetString("EraseRange_SanitizeNvme", resourceCulture);
            }
        }
        
        public static string EraseRange_SanitizeSata {
            get {
                return ResourceManager.GetString("EraseRange_SanitizeSata", resourceCulture);
            }
        }
        
        public static string EraseRange_SecureErase {
            get {
                return ResourceManager.GetString("EraseRange_SecureErase", resourceCulture);
            }
        }
        
        public static string EraseRange_SecureEraseEnhanced {
            get {
                return ResourceManager.GetString("EraseRange_SecureEraseEnhanced", resourceCulture);
            }
        }
        
        public static string EraseVerifyInfo_AnimationName {
            get {
                return ResourceManager.GetString("EraseVerifyInfo_AnimationName", resourceCulture);
            }
        }
        
        public static string EraseVerifyInfo_BlockCounter {
            get {
                return ResourceManager.GetString("EraseVerifyInfo_BlockCounter", resourceCulture);
            }
        }
        
        public static string EraseVerifyInfo_Caption {
            get {
                return ResourceManager.GetString("EraseVerifyInfo_Caption", resourceCulture);
            }
        }
        
        public static string EraseVerifyInfo_FirstBlock {
            get {
                return ResourceManager.GetString("EraseVerifyInfo_FirstBlock", resourceCulture);
            }
        }
        
        public static string EraseVerifyInfo_Intro {
            get {
                return ResourceManager.GetString("EraseVerifyInfo_Intro", resourceCulture);
            }
        }
        
        public static string EraseVerifyInfo_LastBlock {
            get {
                return ResourceManager.GetString("EraseVerifyInfo_LastBlock", resourceCulture);
            }
        }
        
        public static string EraseVerifyInfo_PhaseAfter {
            get {
                return ResourceManager.GetString("EraseVerifyInfo_PhaseAfter", resourceCulture);
            }
        }
        
        public static string EraseVerifyInfo_PhaseBefore {
            get {
                return ResourceManager.GetString("EraseVerifyInfo_PhaseBefore", resourceCulture);
            }
        }
        
        public static string EraseVerifyInfo_PhaseDone {
            get {
                return ResourceManager.GetString("EraseVerifyInfo_PhaseDone", resourceCulture);
            }
        }
        
        public static string EraseVerifyInfo_PhaseErase {
            get {
                return ResourceManager.GetString("EraseVerifyInfo_PhaseErase", resourceCulture);
            }
        }
        
        public static string EraseVerifyInfo_Replay {
            get {
                return ResourceManager.GetString("EraseVerifyInfo_Replay", resourceCulture);
            }
        }
        
        public static string EraseVerifyInfo_StepCheck {
            get {
                return ResourceManager.GetString("EraseVerifyInfo_StepCheck", resourceCulture);
            }
        }
        
        public static string EraseVerifyInfo_StepErase {
            get {
                return ResourceManager.GetString("EraseVerifyInfo_StepErase", resourceCulture);
            }
        }
        
        public static string EraseVerifyInfo_StepWrite {
            get {
                return ResourceManager.GetString("EraseVerifyInfo_StepWrite", resourceCulture);
            }
        }
        
        public static string EraseVerifyInfo_TextAfter {
            get {
                return ResourceManager.GetString("EraseVerifyInfo_TextAfter", resourceCulture);
            }
        }
        
        public static string EraseVerifyInfo_TextBefore {
            get {
                return ResourceManager.GetString("EraseVerifyInfo_TextBefore", resourceCulture);
            }
        }
        
        public static string EraseVerifyInfo_TextBeforeWithBlockSize {
            get {
                return ResourceManager.GetString("EraseVerifyInfo_TextBeforeWithBlockSize", resourceCulture);
            }
        }
        
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        public static string Feedback_ArchiveLogsInfo {
            get {
                return ResourceManager.GetString("Feedback_ArchiveLogsInfo", resourceCulture);
            }
        }
        
        public static string Feedback_ArchiveLogsSaveError {
            get {
                return ResourceManager.GetString("Feedback_ArchiveLogsSaveError", resourceCulture);
            }
        }
        
        public static string Feedback_ArchiveLogsTitle {
            get {
                return ResourceManager.GetString("Feedback_ArchiveLogsTitle", resourceCulture);
            }
        }
        
        public static string Feedback_EmailWatermark {
            get {
                return ResourceManager.GetString("Feedback_EmailWatermark", resourceCulture);
            }
        }
        
        public static string Feedback_MessageWatermark {
            get {
                return ResourceManager.GetString("Feedback_MessageWatermark", resourceCulture);
            }
        }
        
        public static string Feedback_NameWatermark {
            get {
                return ResourceManager.GetString("Feedback_NameWatermark", resourceCulture);
            }
        }
        
        public static string Feedback_Send_Error {
            get {
                return ResourceManager.GetString("Feedback_Send_Error", resourceCulture);
            }
        }
        
        public static string Feedback_Send_Success {
            get {
                return ResourceManager.GetString("Feedback_Send_Success", resourceCulture);
            }
        }
        
        public static string FetchingTheData {
            get {
                return ResourceManager.GetString("FetchingTheData", resourceCulture);
            }
        }
        
        public static string FileCorruptedReadError {
            get {
                return ResourceManager.GetString("FileCorruptedReadError", resourceCulture);
            }
        }
        
        public static string FileExists {
            get {
                return ResourceManager.GetString("FileExists", resourceCulture);
            }
        }
        
        public static string FileIsNotZip {
            get {
                return ResourceManager.GetString("FileIsNotZip", resourceCulture);
            }
        }
        
        public static string FileNotFound {
            get {
                return ResourceManager.GetString("FileNotFound", resourceCulture);
            }
        }
        
        public static string FilePicker_SelectExternalDrive {
            get {
                return ResourceManager.GetString("FilePicker_SelectExternalDrive", resourceCulture);
            }
        }
        
        public static string FileSpace {
            get {
                return ResourceManager.GetString("FileSpace", resourceCulture);
            }
        }
        
        public static string Firmware {
            get {
                return ResourceManager.GetString("Firmware", resourceCulture);
            }
        }
        
        public static string Formatting {
            get {
                return ResourceManager.GetString("Formatting", resourceCulture);
            }
        }
        
        public static string FriendlyName {
            get {
                return ResourceManager.GetString("FriendlyName", resourceCulture);
            }
        }
        
        public static string FrozenInfo_Caption {
            get {
                return ResourceManager.GetString("FrozenInfo_Caption", resourceCulture);
            }
        }
        
        public static string FrozenInfo_Reason {
            get {
                return ResourceManager.GetString("FrozenInfo_Reason", resourceCulture);
            }
        }
        
        public static string FrozenInfo_Step_PlugBack {
            get {
                return ResourceManager.GetString("FrozenInfo_Step_PlugBack", resourceCulture);
            }
        }
        
        public static string FrozenInfo_Step_Unplug {
            get {
                return ResourceManager.GetString("FrozenInfo_Step_Unplug", resourceCulture);
            }
        }
        
        public static string FrozenInfo_Step_Wait {
            get {
                return ResourceManager.GetString("FrozenInfo_Step_Wait", resourceCulture);
            }
        }
        
        public static string FrozenWait_Checking {
            get {
                return ResourceManager.GetString("FrozenWait_Checking", resourceCulture);
            }
        }
        
        public static string FrozenWait_CheckingNotFound {
            get {
                return ResourceManager.GetString("FrozenWait_CheckingNotFound", resourceCulture);
            }
        }
        
        public static string FrozenWait_Frozen {
            get {
                return ResourceManager.GetString("FrozenWait_Frozen", resourceCulture);
            }
        }
        
        public static string FrozenWait_NotFound {
            get {
                return ResourceManager.GetString("FrozenWait_NotFound", resourceCulture);
            }
        }
        
        public static string FrozenWait_Ready {
            get {
                return ResourceManager.GetString("FrozenWait_Ready", resourceCulture);
            }
        }
        
        public static string FrozenWait_SecurityLabel {
            get {
                return ResourceManager.GetString("FrozenWait_SecurityLabel", resourceCulture);
            }
        }
        
        public static string FrozenWait_Unfrozen {
            get {
                return ResourceManager.GetString("FrozenWait_Unfrozen", resourceCulture);
            }
        }
        
        public static string HashResult {
            get {
                return ResourceManager.GetString("HashResult", resourceCulture);
            }
        }
        
        public static string Help {
            get {
                return ResourceManager.GetString("Help", resourceCulture);
            }
        }
        
        public static string IdentifyData_Bytes {
            get {
                return ResourceManager.GetString("IdentifyData_Bytes", resourceCulture);
            }
        }
        
        public static string IdentifyData_Caption {
            get {
                return ResourceManager.GetString("IdentifyData_Caption", resourceCulture);
            }
        }
        
        public static string IdentifyData_Controller {
            get {
                return ResourceManager.GetString("IdentifyData_Controller", resourceCulture);
            }
        }
        
        public static string IdentifyData_Copied {
            get {
                return ResourceManager.GetString("IdentifyData_Copied", resourceCulture);
            }
        }
        
        public static string IdentifyData_DecodedValue {
            get {
                return ResourceManager.GetString("IdentifyData_DecodedValue", resourceCulture);
            }
        }
        
        public static string IdentifyData_Description {
            get {
                return ResourceManager.GetString("IdentifyData_Description", resourceCulture);
            }
        }
        
        public static string IdentifyData_IdentifyDevice {
            get {
                return ResourceManager.GetString("IdentifyData_IdentifyDevice", resourceCulture);
            }
        }
        
        public static string IdentifyData_Namespace {
            get {
                return ResourceManager.GetString("IdentifyData_Namespace", resourceCulture);
            }
        }
        
        public static string IdentifyData_NamespaceId {
            get {
                return ResourceManager.GetString("IdentifyData_NamespaceId", resourceCulture);
            }
        }
        
        public static string IdentifyData_Value {
            get {
                return ResourceManager.GetString("IdentifyData_Value", resourceCulture);
            }
        }
        
        public static string IdentifyData_Word {
            get {
                return ResourceManager.GetString("IdentifyData_Word", resourceCulture);
            }
        }
        
        public static string Information {
            get {
                return ResourceManager.GetString("Information", resourceCulture);
            }
        }
        
        public static string InvalidEmail {
            get {
                return ResourceManager.GetString("InvalidEmail", resourceCulture);
            }
        }
        
        public static string Message {
            get {
                return ResourceManager.GetString("Message", resourceCulture);
            }
        }
        
        public static string MountTargetUponTaskCompletion {
            get {
                return ResourceManager.GetString("MountTargetUponTaskCompletion", resourceCulture);
            }
        }
        
        public static string MountTargetUponTaskCompletion_ToolTip {
            get {
                return ResourceManager.GetString("MountTargetUponTaskCompletion_ToolTip", resourceCulture);
            }
        }
        
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        public static string NetworkShare_AccessDenied {
            get {
                return ResourceManager.GetString("NetworkShare_AccessDenied", resourceCulture);
            }
        }
        
        public static string NetworkShare_ConnectionFailed {
            get {
                return ResourceManager.GetString("NetworkShare_ConnectionFailed", resourceCulture);
            }
        }
        
        public static string NetworkShare_CredentialsRequired {
            get {
                return ResourceManager.GetString("NetworkShare_CredentialsRequired", resourceCulture);
            }
        }
        
        public static string NetworkShare_InvalidCredentials {
            get {
                return ResourceManager.GetString("NetworkShare_InvalidCredentials", resourceCulture);
            }
        }
        
        public static string NetworkShare_PasswordPrompt {
            get {
                return ResourceManager.GetString("NetworkShare_PasswordPrompt", resourceCulture);
            }
        }
        
        public static string NetworkShare_PathNotFound {
            get {
                return ResourceManager.GetString("NetworkShare_PathNotFound", resourceCulture);
            }
        }
        
        public static string NetworkShare_UsernamePrompt {
            get {
                return ResourceManager.GetString("NetworkShare_UsernamePrompt", resourceCulture);
            }
        }
        
        public static string NetworkUnavailable {
            get {
                return ResourceManager.GetString("NetworkUnavailable", resourceCulture);
            }
        }
        
        public static string NewSession {
            get {
                return ResourceManager.GetString("NewSession", resourceCulture);
            }
        }
        
        public static string No_Targets_Clone_explanation {
            get {
                return ResourceManager.GetString("No_Targets_Clone_explanation", resourceCulture);
            }
        }
        
        public static string No_Targets_Erase_explanation {
            get {
                return ResourceManager.GetString("No_Targets_Erase_explanation", resourceCulture);
            }
        }
        
        public static string No_Targets_Restore_explanation {
            get {
                return ResourceManager.GetString("No_Targets_Restore_explanation", resourceCulture);
            }
        }
        
        public static string NotAllocated {
            get {
                return ResourceManager.GetString("NotAllocated", resourceCulture);
            }
        }
        
        public static string NotAllocatedWithSize {
            get {
                return ResourceManager.GetString("NotAllocatedWithSize", resourceCulture);
            }
        }
        
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        public static string OperationCanceled {
            get {
                return ResourceManager.GetString("OperationCanceled", resourceCulture);
            }
        }
        
        public static string Options {
            get {
                return ResourceManager.GetString("Options", resourceCulture);
            }
        }
        
        public static string Options_RememberRange {
            get {
                return ResourceManager.GetString("Options_RememberRange", resourceCulture);
            }
        }
        
        public static string Options_SaveRange_CheckBox_ToolTip {
            get {
                return ResourceManager.GetString("Options_SaveRange_CheckBox_ToolTip", resourceCulture);
            }
        }
        
        public static string Options_SaveRange_ToolTip {
            get {
                return ResourceManager.GetString("Options_SaveRange_ToolTip", resourceCulture);
            }
        }
        
        public static string Overwrite {
            get {
                return ResourceManager.GetString("Overwrite", resourceCulture);
            }
        }
        
        public static string Partitions {
            get {
                return ResourceManager.GetString("Partitions", resourceCulture);
            }
        }
        
        public static string Partitions_Erasing {
            get {
                return ResourceManager.GetString("Partitions_Erasing", resourceCulture);
            }
        }
        
        public static string Partitions_Locked {
            get {
                return ResourceManager.GetString("Partitions_Locked", resourceCulture);
            }
        }
        
        public static string Partitions_Overwritten {
            get {
                return ResourceManager.GetString("Partitions_Overwritten", resourceCulture);
            }
        }
        
        public static string Partitions_Sanitizing {
            get {
                return ResourceManager.GetString("Partitions_Sanitizing", resourceCulture);
            }
        }
        
        public static string PartitionType_EFI {
            get {
                return ResourceManager.GetString("PartitionType_EFI", resourceCulture);
            }
        }
        
        public static string PartitionType_MicrosoftReserved {
            get {
                return ResourceManager.GetString("PartitionType_MicrosoftReserved", resourceCulture);
            }
        }
        
        public static string PartitionType_Recovery {
            get {
                return ResourceManager.GetString("PartitionType_Recovery", resourceCulture);
            }
        }
        
        public static string PartitionVolumeLabel_Empty {
            get {
                return ResourceManager.GetString("PartitionVolumeLabel_Empty", resourceCulture);
            }
        }
        
        public static string PartitionVolumeToolTip_EFIPartition {
            get {
                return ResourceManager.GetString("PartitionVolumeToolTip_EFIPartition", resourceCulture);
            }
        }
        
        public static string PartitionVolumeToolTip_FileSystemWithLetter {
            get {
                return ResourceManager.GetString("PartitionVolumeToolTip_FileSystemWithLetter", resourceCulture);
            }
        }
        
        public static string PartitionVolumeToolTip_MicrosoftReservedPartition {
            get {
                return ResourceManager.GetString("PartitionVolumeToolTip_MicrosoftReservedPartition", resourceCulture);
            }
        }
    }
}
