/*
 * Implements the backup command. Validate checks the source arguments, then the target arguments,
 * then the settings rules. Execute resolves the source device and refuses sources that are busy,
 * ATA locked or being sanitized. It then turns the target argument into a file identifier,
 * connects any share, creates the directory and builds the backup settings before starting the
 * process and waiting on it. Each refused check returns exit code 1 at once, so the order of the
 * checks decides which message the user sees. The target parser and GetCompressionMethod both read
 * the zip and zstd flags, so the target name chosen in parsing feeds the compression choice later.
 */
using System;
using System.IO;
using System.Threading;
using FluentValidation;
using Microsoft.Extensions.Logging;
using SelmeZa.BL;
using SelmeZa.BL.Backup;
using SelmeZa.BL.Erase;
using SelmeZa.BL.Process;
using SelmeZa.BL.Settings;
using SelmeZa.CLI.Interaction.Settings;
using SelmeZa.Common;
using SelmeZa.Common.Emulators;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.UserInteraction;
using SelmeZa.Infrastructure.Services.Network;
using Spectre.Console;
using Spectre.Console.Cli;

namespace SelmeZa.CLI.Interaction.Commands
{
    public class BackupCommand : CLICommand<BackupCommandSettings>
    {
        private readonly ILogger<BackupCommand> __Logger;
        private readonly IValidator<BackupCommandSettings> __SettingsValidator;
        private readonly ProcessSettingsBuilder __ProcessSettingsBuilder;
        private readonly BackupTargetPathParser __BackupTargetPathParser;
        private readonly PathIsDriveChecker __PathIsDriveChecker;
        private readonly DeviceAvailabilityChecker __DeviceAvailabilityChecker;
        private readonly IEncryptionDetectionService __EncryptionDetectionService;
        private readonly IFileInfoService __FileInfoService;
        private readonly IFileOperation __FileOperation;
        private readonly NetworkShareConnector __NetworkShareConnector;
        private readonly ProcessSettingsValidator __ProcessSettingsValidator;

        /// <summary>
        /// The base class receives five of the dependencies, and __Client and __DeviceService,
        /// which are used below but not declared here, come from that base.
        /// </summary>
        public BackupCommand(
        ILogger<BackupCommand> logger,
        IDeviceService deviceService,
        ProcessFactory processFactory,
        IUnmountService unmountService,
        IEncryptionDetectionService encryptionDetectionService,
        IFileInfoService fileInfoService,
        IFileOperation fileOperation,
        ICLIClient consoleApplication,
        IValidator<BackupCommandSettings> validator,
        IEmulatorService emulatorService,
        BackupTargetPathParser backupTargetPathParser,
        PathIsDriveChecker pathIsDriveChecker,
        DeviceAvailabilityChecker deviceAvailabilityChecker,
        ProcessSettingsBuilder processSettingsBuilder,
        NetworkShareConnector networkShareConnector,
        ProcessSettingsValidator processSettingsValidator
        ) : base(processFactory, unmountService, emulatorService, consoleApplication, deviceService)
        {
            __Logger = logger;
            __SettingsValidator = validator;
            __ProcessSettingsBuilder = processSettingsBuilder;
            __BackupTargetPathParser = backupTargetPathParser;
            __PathIsDriveChecker = pathIsDriveChecker;
            __DeviceAvailabilityChecker = deviceAvailabilityChecker;
            __EncryptionDetectionService = encryptionDetectionService;
            __FileInfoService = fileInfoService;
            __FileOperation = fileOperation;
            __NetworkShareConnector = networkShareConnector;
            __ProcessSettingsValidator = processSettingsValidator;
        }

        /// <summary>
        /// The checks stop at the first failure, so a bad source argument is reported before any
        /// target or settings problem.
        /// </summary>
        public override ValidationResult Validate(CommandContext context, BackupCommandSettings settings)
        {
            var sourceValidation = ValidateForSources(context.Arguments);
            if (!sourceValidation.Successful)
            {
                return sourceValidation;
            }

            var targetValidation = ValidateForTargets(context.Arguments);
            if (!targetValidation.Successful)
            {
                return targetValidation;
            }

            return SettingsValidator.ValidateSettings(__SettingsValidator, settings);
        }

        public override int Execute(CommandContext context, BackupCommandSettings settings, CancellationToken cancellationToken)
        {
            base.Execute(context, settings, cancellationToken);

            // PathIsDriveChecker is given the client as well as the target path. A true result
            // means the backup is not started and the command exits with 1.
            if (__PathIsDriveChecker.CheckIfDrive(settings.Target, ProcessType.Backup, __Client))
            {
                __Logger.LogError("Target argument is drive. User choose not start backup process.");
                return 1;
            }

            DeviceId sourceId;

            // With the emulator flag, the source is prepared through PrepareFileDriveEmulator and
            // its NameId is used. Otherwise the trimmed argument is resolved as a device id, and a
            // null result ends the command with 1.
            if (settings.SourceFileDriveEmulator)
            {
                sourceId = PrepareFileDriveEmulator(settings.Source).NameId;
            }
            else
            {
                sourceId = GetDeviceId(settings.Source.Trim());

                if (sourceId == null)
                {
                    return 1;
                }
            }

            // An in-use or ATA-locked source is rejected before the sanitize check and before any
            // work on the target.
            if (__DeviceAvailabilityChecker.CheckDeviceInUse(sourceId, __Client))
            {
                __Logger.LogError("Source device is in use.");
                return 1;
            }

            if (__DeviceAvailabilityChecker.CheckDeviceAtaLocked(sourceId, __Client))
            {
                __Logger.LogError("Source device is ATA locked.");
                return 1;
            }

            // Erasing as a sanitation of source device is checked here because restoring during erasing will
            // create a garbage
            if(__DeviceAvailabilityChecker.CheckDeviceSanitizing(sourceId, __Client, settings.ForceYes, out EraseSettings eraseSettings))
            {
                // When a sanitize is already running on the source, the command follows it instead
                // of backing up, and that result becomes the exit code.
                return FollowRunningSanitize(sourceId, eraseSettings);
            }

            // The parser may add a generated file name or a compression extension to the target,
            // as described in BackupTargetPathParser.
            var result = __BackupTargetPathParser.Parse(settings, sourceId);

            if (result.IsFailure)
            {
                __Logger.LogError("Failed to parse backup target argument: " + settings.Target);
                __Client.Message(MessageType.Error, result.GetError()!);
                return 1;
            }

            var fileSystemTargetId = result.GetValue()!;

            // A false result means the target path lies on the source device, which is refused.
            if (!__ProcessSettingsValidator.CheckBackupRestoreSameDevice(__DeviceService, sourceId, fileSystemTargetId))
            {
                __Client.Message(MessageType.Error, Str.Get("Backup_CannotBackupOnTheSameDisk"));
                __Logger.LogError("Target path is located on the source device.");
                return 1;
            }

            // The share is connected before the directory check so that EnsureDirectoryExist can
            // reach a path on that share.
            if (!__NetworkShareConnector.EnsureConnected(fileSystemTargetId.Path, settings.ShareUsername, settings.SharePassword, __Client))
            {
                return 1;
            }

            if (!EnsureDirectoryExist(fileSystemTargetId.Path))
            {
                return 1;
            }

            // The size strings become byte counts. A byte count of 0 is read further down as the
            // whole device when the encryption share is measured.
            var byteOffset = SizeHelper.GetByteSize(settings.ByteOffset);
            var byteCount = SizeHelper.GetByteSize(settings.ByteCount);

            var compressionMethod = GetCompressionMethod(settings, fileSystemTargetId);
            if (compressionMethod == null)
            {
                return 1;
            }

            // HashType is parsed ignoring case, and Enum.Parse throws for a name that is not a
            // DigestType member. The split size goes through the same size converter as the range.
            var backupSettings = __ProcessSettingsBuilder
                .WithSourceTarget(sourceId, fileSystemTargetId)
                .WithRangeSettings(byteOffset, byteCount, IsDiskRangeChanged(byteOffset, byteCount))
                .WithHashSettings(Enum.Parse<DigestType>(settings.HashType, true))
                .WithBackupTargetFilesSettings(compressionMethod.Value, SizeHelper.GetByteSize(settings.SplitSize))
                .WithFileInfoService(__FileInfoService)
                .BuildBackupSettings();

            SetClientForceSettings(__Client, settings);

            if (backupSettings.BackupTargetFilesSettings.IsCompressed())
            {
                // Device details are fetched only for compressed backups, because only they need
                // the device size and the encryption share.
                var deviceInfo = __DeviceService.GetDeviceInfo(sourceId, GetDevicesRequest.LongRequest);

                // For example, a byteCount of 0 on a 1,000,000,000-byte device gives a
                // localByteCount of 1,000,000,000, measured from byteOffset.
                long localByteCount = byteCount == 0 ? deviceInfo.SizeInBytes : byteCount;
                var encryptionRate = __EncryptionDetectionService.GetEncryptedSpacePercentage(deviceInfo, byteOffset, localByteCount);

                // Encrypted data barely compresses, so above 70% the user is asked; any answer
                // except Yes cancels.
                if (encryptionRate > 70 && __Client.Request(new UserRequestModel()
                {
                    UserRequest = UserRequest.BitlockerBackup,
                    ProcessType = ProcessType.Backup,
                }) != UserAnswer.Yes)
                {
                    return 1;
                }
            }

            // The start is logged only when GetProcess returns a process. The result of
            // WaitProcess is turned into the exit code either way.
            IProcess process = GetProcess(__Client,
            ProcessType.Backup,
            backupSettings);

            if (process != null)
            {
                __Logger.LogInformation("Started BACKUP process from Source => " +
                sourceId.Representation +
                " to TARGET => " +
                fileSystemTargetId.Representation);
            }

            return ExitCodeOf(__Client.WaitProcess(process, sourceId, fileSystemTargetId));
        }

        /// <summary>
        /// Picks the compression in this order: zip flag, zstd flag, a target that IsZip accepts, a
        /// target that IsZstd accepts, and otherwise no compression. Only the zstd-by-target branch
        /// checks the split size. There, a SplitSize other than null or "0" shows an error and
        /// returns null, which makes Execute exit with 1. For example, with no flags, target
        /// "disk.zst" and SplitSize "4G" the result is null, while the same case with SplitSize "0"
        /// gives ZSTD.
        /// </summary>
        private CompressionMethod? GetCompressionMethod(BackupCommandSettings settings, FileId targetId)
        {
            CompressionMethod compressionMethod = CompressionMethod.NO_COMPRESSION;

            if (settings.IsZip)
            {
                compressionMethod = CompressionMethod.ZLIB;
            }
            else if (settings.IsZstd)
            {
                compressionMethod = CompressionMethod.ZSTD;
            }
            else if (__FileInfoService.IsZip(targetId.Path))
            {
                compressionMethod = CompressionMethod.ZLIB;
            }
            else if (__FileInfoService.IsZstd(targetId.Path))
            {
                if (settings.SplitSize is not null and not "0")
                {
                    __Client.Message(MessageType.Error, Str.Get("CLI_ZipAndZstd_Conflict"));
                    return null;
                }

                compressionMethod = CompressionMethod.ZSTD;
            }

            return compressionMethod;
        }

        /// <summary>
        /// Creates the parent directory of the target when it is missing. A path whose
        /// GetDirectoryName is null or empty passes without any directory work. On failure, the
        /// message tells a file already sitting at the directory path apart from other creation
        /// failures, and it is both logged and shown to the user.
        /// </summary>
        private bool EnsureDirectoryExist(string targetPath)
        {
            string? targetDirectory = Path.GetDirectoryName(targetPath);

            if (!string.IsNullOrEmpty(targetDirectory) && !__FileOperation.CreateDirectoryIfNotExists(targetDirectory))
            {
                string message;
                if (__FileOperation.IsFileExists(targetDirectory))
                {
                    message = Str.Get("CLI_Target_CouldntCreateDirectory_FileAlreadyExists", targetDirectory);
                }
                else
                {
                    message = Str.Get("CLI_Target_CouldntCreateDirectories", targetPath);
                }

                __Logger.LogError(message);
                __Client.Message(MessageType.Error, message);
                return false;
            }
            return true;
        }
    }
}
