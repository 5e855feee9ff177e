/*
 * Backs up a byte range of a device into a target file, which may be a plain file, a zstd-wrapped
 * file or a write entry inside a ZIP archive. SetSource opens the disk read-only and SetTarget
 * opens the target. RunInternal then streams the bounded range through the image service, with
 * hashing and statistics. Status decides between a fresh start, where the target must be empty,
 * and a resume, where it must already exist. The archive opened for a ZIP target is held in a
 * field so it stays open while its entry is written, and it is disposed with the target or the
 * process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SelmeZa.BL.Settings;
using Microsoft.Extensions.Logging;
using SelmeZa.BL.Image;
using SelmeZa.BL.Process;
using SelmeZa.BL.Settings.Telemetry;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.UserInteraction;

namespace SelmeZa.BL.Backup;

public class BackupProcess : BaseProcess<BackupSettings>
{
    private readonly ImageService __ImageService;
    private readonly IFilesService __FilesService;
    private readonly IFileInfoService __FileInfoService;
    private readonly IZipService __ZipService;
    private readonly IZstdFileOpener __ZstdFileOpener;
    /// <summary>
    /// Set only by CreateOrOpenArchive, so it stays null for non-ZIP targets; both DisposeTarget
    /// and Dispose release it.
    /// </summary>
    private IZipArchive? __Archive;

    public override ProcessType Type => ProcessType.Backup;

    public BackupProcess(
        ILogger<BackupProcess> logger,
        ImageService imageService,
        IFilesService filesService,
        IFileInfoService fileInfoService,
        IZipService zipService,
        IZstdFileOpener zstdFileOpener,
        BaseProcessParam baseProcessParam,
        IProcessOperationTelemetryFactory telemetryFactory)
        : base(logger, baseProcessParam, telemetryFactory.Create(ProcessType.Backup))
    {
        __ImageService = imageService;
        __FilesService = filesService;
        __FileInfoService = fileInfoService;
        __ZipService = zipService;
        __ZstdFileOpener = zstdFileOpener;
    }

    /// <summary>
    /// The source is limited to ByteOffset through ByteOffset plus BytesCount. Alignment is
    /// computed at the absolute position ByteOffset plus ProcessedBytes, so a resumed run aligns
    /// from where it stopped: offset 1 MiB with 4 MiB done gives 5 MiB.
    /// </summary>
    protected override async Task<ProcessResult> RunInternal(CancellationToken token)
    {
        return await __ImageService.RunImage(
            new BoundedReadable(
                Source,
                this.Settings.RangeSettings.ByteOffset,
                this.Settings.RangeSettings.BytesCount),
            Target,
            GetProcessIOParameters(
                __AlignmentService.CalculateAlignment(
                    Source,
                    RangeSettings.ByteOffset + ProcessedBytes)),
            this.Settings.HashSettings,
            Statistics,
            CurrentProcessEntity.Hash, 
            token);
    }

    public override IFile SetTarget()
    {
        IFile target;
        // ZIP is chosen by the settings flag or by the file info service; a null entry becomes
        // InvalidOperationException.
        if (Settings.IsZipTarget(__FileInfoService))
        {
            var archiveTarget = CreateOrOpenArchive(CompressionMethod.ZLIB);
            target = archiveTarget ?? throw new InvalidOperationException(Str.Get("CantOpenArchive"));
        }
        else
        {
            target = OpenFile();
        }

        return target;
    }

    public override IDevice SetSource()
    {
        var id = SourceTargetSettings.SourceId.FromNameId<DeviceId>();
        // Read-only, so the backup never opens its source for writing.
        var target = DeviceService.GetDisk(id, OpenMode.ReadOnly);
        __Logger.LogInformation("Set Source success");

        return target;
    }

    protected override void UpdateTarget()
    {
        var fileId = SourceTargetSettings.TargetId.FromNameId<FileId>();
        // A SplitSize above zero means split output, and the flag is passed when asking for a
        // unique name.
        var isSplit = this.Settings.BackupTargetFilesSettings.SplitSize > 0;
        var unique = __FilesService.GetUniqueFilename(fileId, isSplit);
        // TargetId is replaced only when the service returned a different path.
        if (unique != fileId.Path)
            SourceTargetSettings.TargetId = new FileId(unique);
    }

    /// <summary>
    /// On a fresh start a new entry is created in an empty file; otherwise the existing file's
    /// entry is reopened for appending. ZipCorruptedException propagates after the file is
    /// disposed, and any other failure is reported as FileNotFoundException.
    /// </summary>
    private IFile? CreateOrOpenArchive(CompressionMethod compression)
    {
        var fileId = SourceTargetSettings.TargetId.FromNameId<FileId>();
        IFile? file = null;

        if (Status == ProcessStatus.Starting)
        {
            file = OpenFile();
            // A non-empty file at start means the target already exists; the handle is released
            // before throwing.
            if (file.SizeInBytes > 0)
            {
                file.Dispose();
                throw new FileExistException(file.NameId.Path);
            }

            // Kept in the field rather than a local so the archive outlives this call while its
            // entry is written.
            __Archive = __ZipService.OpenArchive(file);

            return __Archive.CreateEntryForWrite(compression);
        }

        if (!__FilesService.IsFileExist(fileId, (Settings.BackupTargetFilesSettings.SplitSize > 0)))
            throw new FileNotFoundException(fileId.Path);

        try
        {
            file = OpenFile();
            __Archive = __ZipService.OpenArchive(file);
            return __Archive.OpenEntryForWrite();
        }
        catch (ZipCorruptedException)
        {
            // file can still be null here if OpenFile itself threw.
            file?.Dispose();
            throw;
        }
        catch
        {
            // Every other exception, including open errors, is reported as a missing target.
            __Logger.LogInformation("Target path is not found. Path => " + fileId.Path);
            throw new FileNotFoundException(fileId.Path);
        }
    }

    private IFile OpenFile()
    {
        // Opened read-write with the split size, so a split target is handled by the files
        // service.
        var file = __FilesService.OpenFile(SourceTargetSettings.TargetId.FromNameId<FileId>(), OpenMode.ReadWrite, Settings.BackupTargetFilesSettings.SplitSize);

        // The zstd wrapper is applied here, so a ZIP archive built by CreateOrOpenArchive sits on
        // top of it when both apply.
        if (Settings.IsZstdTarget(__FileInfoService))
            file = __ZstdFileOpener.Open(file);

        return file;
    }

    protected override void DisposeTarget()
    {
        // The base target is released first, then the archive.
        base.DisposeTarget();

        __Archive?.Dispose();
    }

    public override void Dispose()
    {
        base.Dispose();
        __ImageService.Dispose();
        __Archive?.Dispose();
    }

    protected override bool RunPreValidation(IClient client)
    {
        var sourceId = SourceTargetSettings.SourceId.FromNameId<DeviceId>();
        var tFileId = SourceTargetSettings.TargetId.FromNameId<FileId>();
        
        // Fails when the validator reports that the target file lies on the source device.
        if (__ProcessSettingsValidator.CheckBackupRestoreSameDevice(DeviceService, sourceId, tFileId) == false)
        {
            client.Message(MessageType.Error, Str.Get("Backup_CannotBackupOnTheSameDisk"));
            return false;
        }

        return true;
    }

    protected override bool RunValidation(IClient client)
    {
        // BytesCount is filled in when it is zero, before the range is validated.
        if (__ProcessSettingsValidator.SetRangeSettingBytesCountIfZero(this.Settings, Source, client, true) == false)
            return false;
        
        if (__ProcessSettingsValidator.ValidateRangeSettings(Source, RangeSettings, Client, true) == false)
            return false;
        
        // A fresh start refuses a target that already holds data.
        if (Status == ProcessStatus.Starting && Target.SizeInBytes > 0)
        {
            client.Message(MessageType.Error, Str.Get("Backup_TargetFileExists"));
            return false;
        }
        
        // For a compressed target both its compressed and logical sizes must be zero for it to
        // count as missing.
        var notExist = this.Target.IsCompressed
            ? (this.Target.CompressedSize == 0 && this.Target.SizeInBytes == 0)
            : (this.Target.SizeInBytes == 0);
        
        if (Status != ProcessStatus.Starting && notExist)
        {
            client.Message(MessageType.Error, Str.Get("Backup_TargetFileDoesNotExist"));
            return false;
        }

        // A resumed ZIP target must be exactly ProcessedBytes long; 4096 processed against a
        // 4000-byte target is treated as corruption.
        if (Status != ProcessStatus.Starting && Target.SizeInBytes != ProcessedBytes && Settings.IsZipTarget(__FileInfoService))
        {
            client.Message(MessageType.Error, Str.Get("ZipFileCorruptedReadError"));
            return false;
        }

        return true;
    }

    protected override Dictionary<string, string> GetProcessStartedPayload()
    {
        return new ProcessStartedPayloadBuilder(DeviceService).BuildBackupSettings(Settings, Source.NameId);
    }

}
