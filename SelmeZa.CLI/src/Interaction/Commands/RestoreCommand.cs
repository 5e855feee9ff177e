/*
 * Restores an image file onto a target device or a file drive emulator from the command line.
 * Validate checks the source arguments, then the target arguments, then the settings validator.
 * Execute runs fixed gates in order: the source is not a drive, the source parses, the target
 * resolves and is not a boot device, in use, ATA locked or sanitizing, the share connects, and the
 * source file exists and is free. It then sizes source and target, clamps the byte range, asks for
 * confirmation when the image will not fit, builds restore settings, unmounts the target and waits
 * for the process. Most refusals return exit code 1, but a missing source file throws
 * FileNotFoundException and a running sanitize is followed instead.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using SelmeZa.BL;
using SelmeZa.BL.Erase;
using SelmeZa.BL.Restore;
using SelmeZa.BL.Settings;
using SelmeZa.CLI.Interaction.Settings;
using SelmeZa.Common;
using SelmeZa.Common.Emulators;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.UserInteraction;
using Spectre.Console;
using Spectre.Console.Cli;
using System.Threading;

namespace SelmeZa.CLI.Interaction.Commands
{
    public class RestoreCommand : CLICommand<RestoreCommandSettings>
    {
        private readonly ILogger<RestoreCommand> __Logger;
        private readonly IFilesService __FilesService;
        private readonly IFileInfoService __FileInfoService;
        private readonly IZipService __ZipService;
        private readonly IZstdFileOpener __ZstdFileOpener;
        private readonly IValidator<RestoreCommandSettings> __SettingsValidator;
        private readonly ProcessSettingsBuilder __ProcessSettingsBuilder;
        private readonly DeviceAvailabilityChecker __DeviceAvailabilityChecker;
        private readonly SelmeZa.Infrastructure.Services.Network.NetworkShareConnector __NetworkShareConnector;
        private readonly PathIsDriveChecker __PathIsDriveChecker;
        private readonly RestoreSourcePathParser __RestoreSourcePathParser;

        /// <summary>
        /// Process, unmount, emulator, client and device services go to the base class, and the
        /// rest are kept in fields for Execute.
        /// </summary>
        public RestoreCommand(
    ILogger<RestoreCommand> logger,
    ICLIClient client,
    ProcessFactory processFactory,
    IUnmountService unmountService,
    IDeviceService deviceService,
    IFilesService filesService,
    IFileInfoService fileInfoService,
    IZipService zipService,
    IZstdFileOpener zstdFileOpener,
    IValidator<RestoreCommandSettings> validator,
    IEmulatorService emulatorService,
    DeviceAvailabilityChecker deviceAvailabilityChecker,
    ProcessSettingsBuilder processSettingsBuilder,
    SelmeZa.Infrastructure.Services.Network.NetworkShareConnector networkShareConnector,
    PathIsDriveChecker pathIsDriveChecker,
    RestoreSourcePathParser pathParser
    ) : base(processFactory, unmountService, emulatorService, client, deviceService)
        {
            __Logger = logger;
            __SettingsValidator = validator;
            __ProcessSettingsBuilder = processSettingsBuilder;
            __FilesService = filesService;
            __FileInfoService = fileInfoService;
            __ZipService = zipService;
            __ZstdFileOpener = zstdFileOpener;
            __DeviceAvailabilityChecker = deviceAvailabilityChecker;
            __NetworkShareConnector = networkShareConnector;
            __PathIsDriveChecker = pathIsDriveChecker;
            __RestoreSourcePathParser = pathParser;
        }

        public override ValidationResult Validate(CommandContext context, RestoreCommandSettings settings)
        {
            // The first failure is returned, so a bad source argument hides any target or settings
            // errors.
            var result = this.ValidateForSources(context.Arguments);
            if (!result.Successful)
            {
                return result;
            }
            result = this.ValidateForTargets(context.Arguments);
            if (!result.Successful)
            {
                return result;
            }
            return SettingsValidator.ValidateSettings(__SettingsValidator, settings);
        }

        public override int Execute(CommandContext context, RestoreCommandSettings settings, CancellationToken cancellationToken)
        {
            base.Execute(context, settings, cancellationToken);

            // A true result means the source names a drive and the user declined, so nothing
            // further is checked.
            if (__PathIsDriveChecker.CheckIfDrive(settings.Source, ProcessType.Restore, __Client))
            {
                __Logger.LogError("Source argument is drive. User choose not start restore process.");
                return 1;
            }

            var restoreSourceParse = __RestoreSourcePathParser.Parse(settings);
            if (restoreSourceParse.IsFailure)
            {
                __Logger.LogError("Failed to parse restore source argument: {source}", settings.Source);
                // The parser's error text is shown to the user as well as logged.
                __Client.Message(MessageType.Error, restoreSourceParse.GetError());
                return 1;
            }

            DeviceId targetId;
            if (settings.TargetFileDriveEmulator)
            {
                // With the emulator flag, the target id comes from PrepareFileDriveEmulator rather
                // than device lookup, so the null check below does not apply to it.
                targetId = PrepareFileDriveEmulator(settings.Target).NameId;
            }
            else
            {
                // The target is trimmed before lookup. A null id ends the command with 1, and no
                // message is shown here.
                targetId = GetDeviceId(settings.Target.Trim());
                if (targetId == null)
                {
                    return 1;
                }
            }

            // The ?? false treats missing device info as not boot, so only a device reported as
            // boot is refused.
            if (__DeviceService.GetDeviceInfo(targetId, GetDevicesRequest.LongRequest)?.IsBoot ?? false)
            {
                __Client.Message(MessageType.Error, Str.Get("BootDevice_CannotBeErased"));
                __Logger.LogError("Boot device can't be selected as target.");
                return 1;
            }

            if (__DeviceAvailabilityChecker.CheckDeviceInUse(targetId, __Client))
            {
                __Logger.LogError("Target device is in use.");
                return 1;
            }

            if (__DeviceAvailabilityChecker.CheckDeviceAtaLocked(targetId, __Client))
            {
                __Logger.LogError("Target device is ATA locked.");
                return 1;
            }

            // When the target is already sanitizing, the command follows that sanitize with the
            // returned erase settings and returns its code instead of restoring. ForceYes is
            // passed through to the check.
            if (__DeviceAvailabilityChecker.CheckDeviceSanitizing(targetId, __Client, settings.ForceYes, out EraseSettings eraseSettings))
            {
                return FollowRunningSanitize(targetId, eraseSettings);
            }

            var source = restoreSourceParse.GetValue();

            // This must succeed before the existence and in-use checks below, which read the
            // source path.
            if (!__NetworkShareConnector.EnsureConnected(source.Path, settings.ShareUsername, settings.SharePassword, __Client))
            {
                return 1;
            }

            // Force settings are applied to the client before its first question below (split set,
            // size mismatch, unmounting).
            SetClientForceSettings(__Client, settings);

            if (!__FilesService.IsFileExist(source, false))
            {
                // When the named file is missing but the check with the second flag set finds it,
                // the user is offered the first split part, so image.bin becomes image.bin.001.
                // Paths already ending in .001 are not retried.
                if (!source.Path.EndsWith(".001") && __FilesService.IsFileExist(source, true))
                {
                    var firstPartPath = source.Path + ".001";
                    if (__Client.Request(new UserRequestModel()
                    {
                        ProcessType = ProcessType.Restore,
                        UserRequest = UserRequest.RestoreSplitFileExist,
                        RequestData = new string[] { source.Path, firstPartPath }
                    }) == UserAnswer.Yes)
                    {
                        source = new FileId(firstPartPath);
                    }
                    else
                    {
                        // Declining the split part throws instead of returning an exit code.
                        throw new FileNotFoundException(source.Path);
                    }
                }
                else
                {
                    throw new FileNotFoundException(source.Path);
                }
            }

            if (__DeviceAvailabilityChecker.CheckIsFileInUse(source.Path, __Client))
            {
                __Logger.LogError("Source file is in use.");
                return 1;
            }

            // A flag forces the format. Otherwise the file itself is inspected, so an unflagged
            // zip or zstd image is still detected.
            var isZip = settings.IsZip || __FileInfoService.IsZip(source.Path);
            var isZstd = settings.IsZstd || __FileInfoService.IsZstd(source.Path);
            // For zip and zstd sources the size comes from the archive entry or zstd stream rather
            // than from the file on disk.
            var sourceSizeBytes = GetSourceSize(source, isZip, isZstd);
            var targetSizeBytes = __DeviceService.GetDeviceInfo(targetId, GetDevicesRequest.LongRequest).SizeInBytes;
            var byteOffset = SizeHelper.GetByteSize(settings.ByteOffset);
            var byteCount = SizeHelper.GetByteSize(settings.ByteCount);

            // A byte count of zero is treated as no limit, so the whole source is compared with
            // the space after the offset. For example, a 1000-byte target, offset 200, count 0 and
            // a 900-byte source give availableBytes 800 and rangeOverflow true.
            var offsetInsideTarget = byteOffset < targetSizeBytes;
            var availableBytes = targetSizeBytes - byteOffset;
            var rangeOverflow = byteCount == 0
                ? sourceSizeBytes > availableBytes
                : Math.Min(byteCount, sourceSizeBytes) > availableBytes;

            if (!offsetInsideTarget || rangeOverflow)
            {
                // The count is clamped to the space after the offset, so the example count becomes
                // 800. An offset at or past the end makes availableBytes zero or negative, so the
                // count becomes 0: offset 1200 on a 1000-byte target gives -200, then 0.
                byteCount = Math.Max(0, availableBytes);
            }

            var realByteRange = IsDiskRangeChanged(byteOffset, byteCount);
            // With the example's clamped count of 800, this is 900 > 800, which is true. A count
            // of 0 falls back to comparing the source with availableBytes.
            var sourceExceedsRange = byteCount == 0
                ? sourceSizeBytes > availableBytes
                : sourceSizeBytes > byteCount;

            // Because && binds tighter than ||, the prompt appears when a changed range cannot
            // hold the source, or whenever the source is larger than the whole target regardless
            // of range. Any answer other than Yes returns 1.
            if (realByteRange && sourceExceedsRange || sourceSizeBytes > targetSizeBytes)
            {
                if (__Client.Request(new UserRequestModel()
                {
                    ProcessType = ProcessType.Restore,
                    UserRequest = UserRequest.ContinueRestoreWithRangeOrSmallTarget,
                    RequestData = new SourceTargetSizeRequestData()
                    {
                        SourceSizeInBytes = sourceSizeBytes,
                        TargetSizeInBytes = targetSizeBytes
                    }
                }) != UserAnswer.Yes)
                {
                    return 1;
                }
            }

            // The range settings use the clamped byteCount. HashType is parsed case-insensitively,
            // and Enum.Parse throws for a name that is not a DigestType member.
            var restoreSettings = __ProcessSettingsBuilder
                .WithSourceTarget(source, targetId)
                .WithRangeSettings(byteOffset, byteCount, IsDiskRangeChanged(byteOffset, byteCount))
                .WithHashSettings(Enum.Parse<DigestType>(settings.HashType, true))
                .WithMountTargetSettings(settings.IsMount)
                .BuildRestoreSettings(isZip, isZstd);


            // Получение и запуск задачи восстановления образа диска
            var targetDisplayId = ResolveTargetDisplayId(targetId, settings.Target);
            // The target is unmounted after the settings are built and before the process is
            // requested. A failed unmount returns 1.
            var targetUnmountDone = TryUnmountTarget(targetId, __Client, ProcessType.Restore, targetDisplayId);
            if (!targetUnmountDone)
            {
                return 1;
            }
            IProcess? restoreProcess = this.GetProcess(__Client, ProcessType.Restore, restoreSettings);

            if (restoreProcess != null)
            {
                // The start is logged only for a non-null process, but WaitProcess below receives
                // the process either way.
                __Logger.LogInformation("Started RESTORE process from Source => {sourceName} to TARGET => {targetName}", source.Representation, targetId.Representation);
            }

            var result = __Client.WaitProcess(restoreProcess, source, targetId);
            // The exit code is derived from the waited process result.
            return CLICommand<RestoreCommandSettings>.ExitCodeOf(result);
        }

        /// <summary>
        /// Zip is checked before zstd, so a source flagged or detected as both is sized as zip.
        /// Each branch disposes what it opens before returning the size.
        /// </summary>
        private long GetSourceSize(FileId source, bool isZip, bool isZstd = false)
        {
            if (isZip || __FileInfoService.IsZip(source.Path))
            {
                using var archive = __ZipService.OpenArchive(source, OpenMode.ReadOnly);
                using var entry = archive.OpenEntryForRead();
                return entry.SizeInBytes;
            }
            else if (isZstd || __FileInfoService.IsZstd(source.Path))
            {
                using var file = __FilesService.OpenFile(source, OpenMode.ReadOnly);
                using var zstdStream = __ZstdFileOpener.Open(file);
                return zstdStream.SizeInBytes;
            }
            else
            {
                using var file = __FilesService.OpenFile(source, OpenMode.ReadOnly);
                return file.SizeInBytes;
            }
        }
    }
}
