/*
 * Collects process options through chained With calls, each of which replaces one private field
 * and returns the same builder, and then copies those fields into erase, clone, backup or restore
 * settings. The constructor gives range and hash settings default instances, so both are never
 * null in built settings. Source/target, backup-file and mount settings stay null until their With
 * call runs. Each Build method reads the fields as they are at that moment, so one builder can
 * produce several settings objects, and a later With call affects only builds made after it.
 */
using SelmeZa.BL.Backup;
using SelmeZa.BL.Clone;
using SelmeZa.BL.Erase;
using SelmeZa.BL.Restore;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;

namespace SelmeZa.BL.Settings;

public class ProcessSettingsBuilder
{
    private RangeSettings __RangeSettings;
    private SourceTargetSettings __SourceTargetSettings;
    private HashSettings __HashSettings;
    private BackupTargetFilesSettings __BackupTargetFilesSettings;
    private MountTargetSettings __MountTargetSettings;
    private IFileInfoService __FileInfoService;
    private bool __ShutdownOnSuccess;
    private EraseMode __EraseMode;
    private ErasePlanPreset __ErasePlanPreset;
    /// <summary>
    /// Stays null unless WithErasePlanMode is called, and the built EraseSettings then carries a
    /// null PlanMode, which the started payload leaves out.
    /// </summary>
    private ErasePlanMode? __ErasePlanMode;

    /// <summary>
    /// Range and hash get instances here so that Clone, Backup and Restore builds never pass null
    /// for them, even when their With methods are skipped.
    /// </summary>
    public ProcessSettingsBuilder()
    {
        __RangeSettings = new RangeSettings();
        __HashSettings = new HashSettings();
        __ShutdownOnSuccess = false;
    }

    /// <summary>
    /// Replaces the whole range, not single members. With the default isDiskRangedChanged of false,
    /// the started payload reports only that the range was unchanged and leaves out start and end.
    /// </summary>
    public ProcessSettingsBuilder WithRangeSettings(long byteOffset, long bytesCount,
        bool isDiskRangedChanged = false)
    {
        __RangeSettings = new RangeSettings
        {
            ByteOffset = byteOffset, BytesCount = bytesCount, IsDiskRangedChanged = isDiskRangedChanged,
        };
        return this;
    }

    public ProcessSettingsBuilder WithSourceTarget(NameId sourceNameId, NameId targetNameId)
    {
        __SourceTargetSettings = new SourceTargetSettings { SourceId = sourceNameId, TargetId = targetNameId, };
        return this;
    }

    /// <summary>
    /// Used where only a target drive exists. It overwrites any earlier WithSourceTarget call,
    /// including its source.
    /// </summary>
    public ProcessSettingsBuilder WithTarget(NameId targetNameId)
    {
        __SourceTargetSettings = new SourceTargetSettings { SourceId = null, TargetId = targetNameId, };
        return this;
    }

    public ProcessSettingsBuilder WithHashSettings(DigestType hashAlgorithm)
    {
        __HashSettings = new HashSettings { HashType = hashAlgorithm, };

        return this;
    }

    public ProcessSettingsBuilder WithBackupTargetFilesSettings(CompressionMethod compressionFormat, long splitSize)
    {
        __BackupTargetFilesSettings = new BackupTargetFilesSettings(compressionFormat, splitSize);
        return this;
    }

    public ProcessSettingsBuilder WithMountTargetSettings(bool mountTarget)
    {
        __MountTargetSettings = new MountTargetSettings { IsMountTarget = mountTarget, };
        return this;
    }

    public ProcessSettingsBuilder WithFileInfoService(IFileInfoService fileInfoService)
    {
        __FileInfoService = fileInfoService;
        return this;
    }

    public ProcessSettingsBuilder WithShutdownOnSuccess(bool shutdownOnSuccess)
    {
        __ShutdownOnSuccess = shutdownOnSuccess;
        return this;
    }

    public ProcessSettingsBuilder WithEraseMode(EraseMode eraseMode)
    {
        __EraseMode = eraseMode;
        return this;
    }

    public ProcessSettingsBuilder WithErasePlanPreset(ErasePlanPreset preset)
    {
        __ErasePlanPreset = preset;
        return this;
    }

    public ProcessSettingsBuilder WithErasePlanMode(ErasePlanMode mode)
    {
        __ErasePlanMode = mode;
        return this;
    }

    /// <summary>
    ///     Single-pattern overwrite erase: the pattern becomes one hex pass.
    /// </summary>
    public EraseSettings BuildEraseSettings(string erasePattern, FileSystemType fileSystemAfterErase)
    {
        // The pattern string is wrapped as it is and goes through the same random-pattern
        // resolution as the list overload.
        return BuildEraseSettings([ErasePass.Hex(erasePattern)], fileSystemAfterErase);
    }

    /// <summary>
    ///     Overwrite erase from a list of passes. Random passes without a pattern are resolved to a concrete byte here.
    /// </summary>
    public EraseSettings BuildEraseSettings(IReadOnlyList<ErasePass> passes, FileSystemType fileSystemAfterErase)
    {
        // ToArray runs the Select right away, so every random pattern is fixed inside the returned
        // settings. Building again from the same pass list calls PickByte again for each random
        // pass without a pattern.
        return new EraseSettings
        {
            RangeSettings = __RangeSettings,
            SourceTargetSettings = __SourceTargetSettings,
            Passes = passes.Select(ResolveRandomPattern).ToArray(),
            MountTargetSettings = __MountTargetSettings,
            FileSystemAfterErase = fileSystemAfterErase,
            Mode = __EraseMode,
            Preset = __ErasePlanPreset,
            PlanMode = __ErasePlanMode,
            ShutdownOnSuccess = __ShutdownOnSuccess,
        };
    }

    private static ErasePass ResolveRandomPattern(ErasePass pass)
    {
        // Non-random passes, and random passes that already carry a pattern, are returned
        // unchanged.
        if (pass.Kind != ErasePassKind.Random || pass.Pattern != null)
        {
            return pass;
        }

        // The with expression makes a modified copy, so the caller's pass list is not changed.
        return pass with { Pattern = RandomPassPattern.PickByte() };
    }

    /// <summary>
    /// Clone settings carry hash and mount options but no backup-file settings.
    /// </summary>
    public CloneSettings BuildCloneSettings()
    {
        return new CloneSettings
        {
            RangeSettings = __RangeSettings,
            SourceTargetSettings = __SourceTargetSettings,
            HashSettings = __HashSettings,
            MountTargetSettings = __MountTargetSettings,
            ShutdownOnSuccess = __ShutdownOnSuccess,
        };
    }

    /// <summary>
    /// Backup settings carry no mount settings. BackupTargetFilesSettings is null unless it was
    /// set, and the started payload then reports format "raw" and no splitting.
    /// </summary>
    public BackupSettings BuildBackupSettings()
    {
        return new BackupSettings
        {
            RangeSettings = __RangeSettings,
            SourceTargetSettings = __SourceTargetSettings,
            HashSettings = __HashSettings,
            BackupTargetFilesSettings = __BackupTargetFilesSettings,
            ShutdownOnSuccess = __ShutdownOnSuccess,
        };
    }

    /// <summary>
    /// The two force flags are copied through as given. Nothing here checks whether both are true.
    /// </summary>
    public RestoreSettings BuildRestoreSettings(bool forceIsZip = false, bool forceIsZstd = false)
    {
        return new RestoreSettings
        {
            RangeSettings = __RangeSettings,
            SourceTargetSettings = __SourceTargetSettings,
            HashSettings = __HashSettings,
            ForceIsZip = forceIsZip,
            ForceIsZstd = forceIsZstd,
            MountTargetSettings = __MountTargetSettings,
            ShutdownOnSuccess = __ShutdownOnSuccess,
        };
    }
}
