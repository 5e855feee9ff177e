/*
 * Checks the localized string tables in two ways. First it reads every public static string of
 * four resource classes by reflection and requires text. It also looks up the keys built at run
 * time from ProcessType names and StrId fields. Then it formats each key in FORMATTED_KEYS with
 * exactly the argument count listed beside it, and with one argument fewer. Adding a placeholder
 * to a text, or an argument to a call, means changing that key's number here, or this test fails.
 */
using System.Reflection;
using SelmeZa.Common;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities;
using Xunit;

namespace SelmeZa.Tests.Common;

public class StringTablesTests
{
    // Keys the code formats, each with the number of arguments its callers pass.
    private const string FORMATTED_KEYS = """
        CapacityLimit_AmaTooltip:2 CapacityLimit_DcoTooltip:2 CapacityLimit_HpaTooltip:2 CLI_Arguments_Tip:2
        CLI_Device_AtaLocked:2 CLI_Device_In_Use:2 CLI_Device_RunningSanitizeLeft:2
        CLI_Device_RunningSanitizeQuestion:3 CLI_Erase_FormatWithRange:2 CLI_Erase_ModeInvalid:1
        CLI_Erase_MultiPassPattern:2 CLI_Erase_NoteSecureErasePassword:1 CLI_Erase_NoteSecureEraseText:2
        CLI_Erase_NoteVerificationText:3 CLI_Erase_NoteWinPeText:1 CLI_Erase_OptionNotForMode:3
        CLI_Erase_PassDuplicated:1 CLI_Erase_PassesWithSinglePattern:2 CLI_Erase_PassMissing:1
        CLI_Erase_PassNumberInvalid:2 CLI_Erase_PassPatternEmpty:1 CLI_Erase_PassPatternInvalid:1
        CLI_Erase_PassPatternIsOdd:1 CLI_Erase_SanitizePatternTooLong:4 CLI_Erase_TargetSpecifiedTwice:1
        CLI_Erase_VerifyRequiresPasses:2 CLI_Error_Administrator_Required:1 CLI_Error_Available_Commands:2
        CLI_Error_Command_Help:3 CLI_Error_Quotes_Suggestion:1 CLI_File_In_Use:1 CLI_PathExpected_ActualShortID:2
        CLI_PathExpected_ActualSystemID:2 CLI_Restore_SplitFileExist:3 CLI_Target_CouldntCreateDirectories:1
        CLI_Target_CouldntCreateDirectory_FileAlreadyExists:1 CLI_TargetEraseQuestion:5
        CLI_TargetOverwriteQuestion:5 CLI_Tip_NetUse_In_Arguments:2 CLI_WrapSystemId:2 Drive_Not_Found:1
        DriveCompare_Apart:1 DriveCompare_ApartLittleChanged:1 DriveCompare_FlagsCleared:1 DriveCompare_FlagsSet:1
        DriveCompare_HealthChange:2 DriveCompare_NoData:1 DriveCompare_RolledBack:1 DriveCompare_Step:1
        DriveCompare_Unchanged:1 DriveDetails_Advanced:1 DriveDetails_AtHours:1 DriveDetails_CapacityExactTooltip:1
        DriveDetails_CapacityInBytes:1 DriveDetails_ControllerBusyTimeHours:1
        DriveDetails_ControllerBusyTimeMinutes:1 DriveDetails_DevicePosition:2 DriveDetails_EnduranceChanged:2
        DriveDetails_EnduranceRemaining:1 DriveDetails_EnduranceSinceFirstInspection:1
        DriveDetails_EnduranceUnchanged:1 DriveDetails_EnduranceUsed:1 DriveDetails_ErrorHistory_CommandTimeouts:1
        DriveDetails_ErrorHistory_ReportedUncorrectable:1 DriveDetails_HealthMediaErrors:1
        DriveDetails_HealthReason_EnduranceExhausted:1 DriveDetails_HealthReason_SpareNearThreshold:2
        DriveDetails_HealthSpareBelowThreshold:2 DriveDetails_HostMemoryBufferSizesTooltip:2 DriveDetails_HoursAgo:1
        DriveDetails_LastAtaErrorTooltip:1 DriveDetails_Namespaces:1 DriveDetails_NcqValue:1
        DriveDetails_NextDrive:1 DriveDetails_NvmeRevisionTooltip:1 DriveDetails_PowerManagementValue:1
        DriveDetails_PowerOnHoursValue:1 DriveDetails_PreviousDrive:1 DriveDetails_SctErcValue:1
        DriveDetails_SctLifetime:1 DriveDetails_SctOperatingLimit:1 DriveDetails_SctOverLimit:1
        DriveDetails_SctPowerCycle:1 DriveDetails_SectorFormatValue:2 DriveDetails_SecurityEraseMinutes:1
        DriveDetails_SecurityEraseMinutesOver:1 DriveDetails_SelfTestLast:2 DriveDetails_SelfTestLifetimeValue:1
        DriveDetails_SelfTestOutcomeFailedAtLba:1 DriveDetails_SelfTestRanAtTooltip:1
        DriveDetails_SurfaceBadSectors:1 DriveDetails_SurfacePending:1 DriveDetails_SurfaceReallocated:1
        DriveDetails_SurfaceUncorrectable:1 DriveDetails_TakeOfflineMessage:1 DriveDetails_TemperatureThresholds:3
        DriveDetails_TemperatureTimeAbove:1 DriveDetails_UnsafeShutdownsValue:2 DriveDetails_UsbBridgeBannerTitle:1
        DriveDetails_UsbBridgeLinkTooltip:2 DriveDetails_UsbMaxPowerValue:1 DriveDetails_UsbPortOnlyValue:1
        DriveDetails_UsbPortValue:2 DriveHistory_Ago:1 DriveHistory_ChangedSince:1 DriveHistory_CompareSelected:2
        DriveHistory_DeleteSnapshotMessage:1 DriveHistory_DuringTask:1 DriveHistory_Name_After:2
        DriveHistory_Name_Before:1 DriveHistory_Name_During:2 DriveHistory_PageRange:3 DriveHistory_ReadLater:1
        DriveHistory_SnapshotBanner:1 DriveHistory_UsageRead:1 DriveHistory_UsageWritten:1 DriveInaccessibleError:1
        DriveScreenshot_LinkMaximum:1 DriveScreenshot_RotationRate:1 DriveScreenshot_SaveFailed:1
        DriveScreenshot_SmartTitle:1 DriveScreenshot_SmartTitleRaw:1 Erase_CheckFailed:3 Erase_CheckReadErrors:2
        Erase_CheckSignatureGone:1 Erase_CheckSignatureLeft:2 Erase_CheckSignatureLeftAndReadErrors:3
        Erase_CheckWriteErrorsReadErrors:3 Erase_CheckWriteErrorsSignatureGone:2
        Erase_CheckWriteErrorsSignatureLeft:3 Erase_CheckWriteErrorsSignatureLeftAndReadErrors:4
        Erase_ConnectedThroughUsbBridge:1 Erase_FileSystemFormat_DeviceGone:1 Erase_FileSystemFormat_Failed:1
        Erase_FormatNvm_DeviceGone:1 Erase_FormatNvm_NotFinished:1 Erase_FormatNvm_NotStarted:1 Erase_FormattingTo:1
        Erase_ModeNotAllowedOverUsb:1 Erase_ModeNotSupportedByDrive:1 Erase_ModeRequiresWinPe:1
        Erase_ModeSupportUnreadable:1 Erase_Sanitize_AlreadyRunning:1 Erase_Sanitize_DeviceGone:1
        Erase_Sanitize_Failed:1 Erase_Sanitize_FailureMode:1 Erase_Sanitize_Frozen:1 Erase_Sanitize_NotFinished:1
        Erase_Sanitize_NotRunning:1 Erase_Sanitize_NotStarted:1 Erase_Sanitize_ProgressUnavailable:1
        Erase_SecureErase_CountExpired:1 Erase_SecureErase_DeviceGone:2 Erase_SecureErase_Failed:1
        Erase_SecureErase_FailedWithPasswordSet:2 Erase_SecureErase_Frozen:1 Erase_SecureErase_Locked:1
        Erase_SecureErase_NotFinished:2 Erase_SecureErase_NotStarted:1 Erase_SignatureStep:2
        Erase_VerificationFailed:3 Erase_VerificationReadFailed:2 EraseCheck_FailedCount:3 ErasePass_Error_TooLong:1
        ErasePasses_CountFormat:1 EraseVerifyInfo_BlockCounter:2 EraseVerifyInfo_PhaseBefore:1
        EraseVerifyInfo_TextBefore:3 EraseVerifyInfo_TextBeforeWithBlockSize:4 Feedback_ArchiveLogsSaveError:1
        Feedback_Send_Error:1 FileExists:1 FileNotFound:1 IdentifyData_Copied:1 IdentifyData_NamespaceId:1
        NetworkShare_AccessDenied:1 NetworkShare_CredentialsRequired:1 NetworkShare_InvalidCredentials:1
        NetworkShare_PathNotFound:1 ProcessSettingsValidator_ByteOffsetIsLargerThanSource:1
        ProcessSettingsValidator_BytesOffsetLargeThanSourceSize:1
        ProcessSettingsValidator_LastByteIsLargetThanSource:1 Report_SaveFailed:1 SeagateFarm_Hours:1
        SeagateFarm_Sectors:1 SeagateFarm_SummaryMismatch:2 ShutdownTimerMessage:1
        Smart_HealthReason_BelowThreshold:3 Smart_HealthReason_RawValue:2 Smart_HealthReason_SelfTestFailed:1
        Smart_HealthReason_TemperatureOverLimit:2 Smart_HealthReason_TemperatureOverLimitHistory:1
        Smart_HealthReason_WorstBelowThreshold:3 Stats_PassProgress:2 Stats_Time_Left_Over:1
        Telemetry_Failure_CantSend_HttpCode:1 UpdateAvailableText:1 WinPE_Feedback_LogsSaved:1
        WinPeInfo_ReasonDirect:1 WinPeInfo_ReasonWithCommand:1 WinPeInfo_ReasonWithCommandOneWay:1
        ZipFileCorruptedReadErrorParam:1
        """;

    // Keys read both with and without arguments, so their text holds no placeholder.
    private static readonly string[] __KeysReadWithAndWithoutArguments =
        ["FileIsNotZip", "NetworkShare_ConnectionFailed", "ProcessInProgress_CompletedSuccessfully", "Telemetry_Failure_CantSend_Error"];

    /// <summary>
    /// One loop covers the generated properties; the other covers Str.Get with keys that exist only
    /// as strings.
    /// </summary>
    [Fact]
    public void EveryKeyOfTheFourTablesResolvesToText()
    {
        // The properties are static, so GetValue is called with a null target. The name of any
        // empty entry is passed as the assertion message.
        foreach (var table in new[] { typeof(StringConstants), typeof(AtaIdentifyTooltips), typeof(NvmeIdentifyTooltips), typeof(SmartAttributeDescriptions) })
        {
            // Only string-typed properties are checked, so static properties of any other type on
            // these classes are skipped.
            foreach (var property in table.GetProperties(BindingFlags.Public | BindingFlags.Static).Where(it => it.PropertyType == typeof(string)))
                Assert.False(string.IsNullOrWhiteSpace((string)property.GetValue(null)), $"{table.Name}.{property.Name}");
        }

        // Str.Get reads the same table, also for the keys built at run time and the StrId names.
        foreach (var processType in Enum.GetValues<ProcessType>())
            Assert.NotEmpty(Str.Get(processType.ToString()));
        // GetFields with no flags returns public fields. Reading each with a null target requires
        // them to be static strings, and each value is a key that must resolve to text.
        foreach (var field in typeof(StrId).GetFields())
            Assert.NotEmpty(Str.Get((string)field.GetValue(null)));
        // The generated property and Str.Get return the same text for the same key, which shows
        // both read the same table.
        Assert.Equal(StringConstants.Stats_Restored, Str.Get("Stats_Restored"));
    }

    /// <summary>
    /// Each entry of FORMATTED_KEYS is checked against its placeholder count from both sides:
    /// enough arguments fill every placeholder, and one argument fewer must fail.
    /// </summary>
    [Fact]
    public void FormattedKeysTakeAsManyArgumentsAsTheirCallersPass()
    {
        // Spaces and line breaks both separate entries, and empty pieces are dropped, so entries
        // can wrap freely inside the raw string.
        foreach (var entry in FORMATTED_KEYS.Split([' ', '\n', '\r'], StringSplitOptions.RemoveEmptyEntries))
        {
            // For "CLI_Erase_SanitizePatternTooLong:4", the key is everything before the colon.
            var key = entry[..entry.IndexOf(':')];
            // The text after the colon gives the count. For the entry above that is 4, so args
            // becomes ["x", "x", "x", "x"].
            var args = Enumerable.Repeat<object>("x", int.Parse(entry[(key.Length + 1)..])).ToArray();

            // With every argument supplied, no brace may remain in the result, so no placeholder
            // went unfilled.
            Assert.DoesNotContain("{", Str.Get(key, args));
            // One argument fewer must fail, so the text uses the last argument too.
            Assert.Throws<FormatException>(() => string.Format(Str.Get(key), args[..^1]));
        }

        // Str.Get with no arguments returns the raw text, as the string.Format check above relies
        // on, so a placeholder in these keys would show up literally.
        foreach (var key in __KeysReadWithAndWithoutArguments)
            Assert.DoesNotContain("{", Str.Get(key));
    }
}
