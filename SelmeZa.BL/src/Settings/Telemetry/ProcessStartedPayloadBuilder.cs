/*
 * Builds the string dictionaries used as "_Started" payloads for clone, backup, restore and erase
 * runs. The device service supplies each drive's bus type, and the other values come from the
 * settings. For erase, the static BuildEraseContext first collects runtime facts, and
 * BuildEraseSettings then copies that context and adds keys that depend on the mode. Booleans are
 * written with ToString as "True" or "False", except Split_to_files, which uses lowercase.
 */
using SelmeZa.BL.Backup;
using SelmeZa.BL.Clone;
using SelmeZa.BL.Erase;
using SelmeZa.BL.Restore;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Entities.Snapshots;
using SelmeZa.Domain.Enums;

namespace SelmeZa.BL.Settings.Telemetry;

public class ProcessStartedPayloadBuilder
{
    private const string SOURCE_TYPE = "SourceType";
    private const string TARGET_TYPE = "TargetType";
    private const string HASH_ENABLED = "Options_HashEnabled";
    private const string MOUNT_ENABLED = "Options_MountEnabled";
    private const string RANGE_CHANGED = "Options_RangeChanged";
    private const string RANGE_START = "Options_RangeStart";
    private const string RANGE_END = "Options_RangeEnd";

    private const string ERASE_PATTERN = "Options_Pattern";
    private const string ERASE_METHOD = "Options_Method";
    private const string ERASE_PASS_COUNT = "Options_PassCount";
    private const string ERASE_PRESET = "Options_Preset";
    private const string ERASE_PLAN_MODE = "Options_PlanMode";
    private const string ERASE_VERIFY_ENABLED = "Options_VerifyEnabled";
    private const string ERASE_FILE_SYSTEM = "Options_FileSystem";
    private const string TARGET_DEVICE_TYPE = "TargetDeviceType";
    private const string IS_WIN_PE = "IsWinPE";
    private const string BRIDGE_VID_PID = "Bridge_VidPid";

    private const string BACKUP_FORMAT = "Backup_Format";
    private const string SPLIT_TO_FILES = "Split_to_files";

    private const string RESTORE_FORMAT = "Restore_Format";

    private readonly IDeviceService __DeviceService;

    public ProcessStartedPayloadBuilder(IDeviceService deviceService)
    {
        __DeviceService = deviceService;
    }

    public Dictionary<string, string> BuildCloneSettings(CloneSettings settings, NameId sourceId, NameId targetId)
    {
        // Clone is the only payload that reports both source and target bus types.
        var payload = new Dictionary<string, string>
        {
            [SOURCE_TYPE] = __DeviceService.GetDeviceBusTypeByNameId(sourceId),
            [TARGET_TYPE] = __DeviceService.GetDeviceBusTypeByNameId(targetId),
            [HASH_ENABLED] = IsHashEnabled(settings.HashSettings),
            [MOUNT_ENABLED] = settings.MountTargetSettings.IsMountTarget.ToString(),
        };

        AddRangeSettings(payload, settings.RangeSettings);

        return payload;
    }

    public Dictionary<string, string> BuildBackupSettings(BackupSettings settings, NameId sourceId)
    {
        // Zstd is checked before zip, so settings with both flags report "zstd". Null backup-file
        // settings give "raw", and the lifted comparison with null makes split "false".
        var payload = new Dictionary<string, string>
        {
            [SOURCE_TYPE] = __DeviceService.GetDeviceBusTypeByNameId(sourceId),
            [HASH_ENABLED] = IsHashEnabled(settings.HashSettings),
            [BACKUP_FORMAT] = settings.BackupTargetFilesSettings?.IsZstd == true ? "zstd"
                : settings.BackupTargetFilesSettings?.IsZip == true ? "zip" : "raw",
            [SPLIT_TO_FILES] = settings.BackupTargetFilesSettings?.SplitSize > 0 ? "true" : "false",
        };
        AddRangeSettings(payload, settings.RangeSettings);

        return payload;
    }

    public Dictionary<string, string> BuildRestoreSettings(RestoreSettings settings, NameId targetId,
        string restoreFormat)
    {
        // The restore format is passed in by the caller and is not derived from the settings.
        var payload = new Dictionary<string, string>
        {
            [TARGET_TYPE] = __DeviceService.GetDeviceBusTypeByNameId(targetId),
            [HASH_ENABLED] = IsHashEnabled(settings.HashSettings),
            [MOUNT_ENABLED] = settings.MountTargetSettings.IsMountTarget.ToString(),
            [RESTORE_FORMAT] = restoreFormat,
        };

        AddRangeSettings(payload, settings.RangeSettings);

        return payload;
    }

    public Dictionary<string, string> BuildEraseSettings(EraseSettings settings, NameId targetId,
        IReadOnlyDictionary<string, string> eraseContext)
    {
        // The context is copied, so the caller's dictionary stays untouched. The initializer and
        // the later pattern entries use Add, which throws if the context already holds the same
        // key.
        var payload = new Dictionary<string, string>(eraseContext)
        {
            { TARGET_TYPE, __DeviceService.GetDeviceBusTypeByNameId(targetId) },
            { MOUNT_ENABLED, settings.MountTargetSettings.IsMountTarget.ToString() },
        };

        // Overwrite modes report range and pass plan. a sanitize overwrite reports only its optional pattern,
        // and other modes add nothing.
        if (settings.Mode.IsOverwrite())
        {
            AddRangeSettings(payload, settings.RangeSettings);
            AddPassPlan(payload, settings);
        }
        else if (settings.Mode == EraseMode.SanitizeOverwrite)
        {
            // A sanitize overwrite adds Options_Pattern only when a pattern is set.
            if (settings.Pattern is { } overwritePattern)
            {
                payload.Add(ERASE_PATTERN, overwritePattern);
            }
        }

        return payload;
    }

    /// <summary>
    ///     Runtime facts for one erase run: method, file system after erase, target device type,
    ///     WinPE flag and, when present, the USB bridge vendor and product ids.
    /// </summary>
    public static Dictionary<string, string> BuildEraseContext(EraseSettings settings,
        DeviceType targetDeviceType, DriveUsbBridge? usbBridge, bool isRunningInWinPe)
    {
        var context = new Dictionary<string, string>
        {
            [ERASE_METHOD] = settings.Mode.ToString(),
            [ERASE_FILE_SYSTEM] = settings.FileSystemAfterErase.ToString(),
            [TARGET_DEVICE_TYPE] = targetDeviceType.ToString(),
            [IS_WIN_PE] = isRunningInWinPe.ToString(),
        };
        if (usbBridge is { } bridge)
        {
            // The ids are written as four uppercase hex digits, so vendor 0x12AB and product 0x3
            // give "12AB:0003".
            context[BRIDGE_VID_PID] = $"{bridge.VendorId:X4}:{bridge.ProductId:X4}";
        }

        return context;
    }

    /// <summary>
    ///     Records the configured passes, the effective pass count, the preset, whether a verification
    ///     pass is planned and, when set, the plan mode.
    /// </summary>
    private static void AddPassPlan(Dictionary<string, string> payload, EraseSettings settings)
    {
        // Options_Pattern lists the passes as configured, while the pass count and verify flag
        // come from the effective sequence. Passes [Hex "00", Random] give "00,random", so a
        // random pass's resolved byte is not reported.
        var effective = ErasePassSequence.Effective(settings.Passes);

        payload.Add(ERASE_PATTERN, string.Join(",", settings.Passes.Select(FormatPass)));
        payload.Add(ERASE_PASS_COUNT, effective.Count.ToString());
        payload.Add(ERASE_PRESET, settings.Preset.ToString());
        payload.Add(ERASE_VERIFY_ENABLED, effective.Any(pass => pass.Kind == ErasePassKind.Verify).ToString());
        if (settings.PlanMode is { } planMode)
        {
            payload.Add(ERASE_PLAN_MODE, planMode.ToString());
        }
    }

    private static string FormatPass(ErasePass pass)
    {
        // Any kind other than random or verify reports its own pattern text.
        return pass.Kind switch
        {
            ErasePassKind.Random => "random",
            ErasePassKind.Verify => "verify",
            _ => pass.Pattern!,
        };
    }

    private static string IsHashEnabled(HashSettings hashSettings)
    {
        // "True" for any digest other than None.
        return (hashSettings.HashType != DigestType.None).ToString();
    }

    private static void AddRangeSettings(Dictionary<string, string> payload, RangeSettings rangeSettings)
    {
        // RangeChanged is always written. Start and end are added only for a changed range.
        payload[RANGE_CHANGED] = rangeSettings.IsDiskRangedChanged.ToString();

        if (!rangeSettings.IsDiskRangedChanged)
        {
            return;
        }

        payload[RANGE_START] = rangeSettings.ByteOffset.ToString();
        // The end is written inclusive: an EndOffset of 4096 is reported as 4095.
        payload[RANGE_END] = (rangeSettings.EndOffset - 1).ToString();
    }
}
