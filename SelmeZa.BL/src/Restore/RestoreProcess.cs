/*
 * Restores a file image onto a disk device. SetSource opens the source file, or a zip entry, or
 * wraps it in a zstd reader when forced or detected, and SetTarget opens the disk read-write. The
 * validation steps reject restoring from the same disk and fit the byte range to the source and
 * target sizes. RunInternal first reads a compressed source forward past ProcessedBytes, then
 * passes range-bounded source and target views to the image service. Dispose releases the image
 * service and any archive opened for the source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.BL.Image;
using SelmeZa.BL.Process;
using SelmeZa.BL.Settings.Telemetry;
using SelmeZa.Domain.Entities;
using Microsoft.Extensions.Logging;

namespace SelmeZa.BL.Restore;

public class RestoreProcess : BaseProcess<RestoreSettings>
{
    #region Private Fields

    private readonly IFileInfoService __FileInfoService;
    private readonly ImageService __ImageService;
    private readonly IFilesService __FilesService;
    private readonly IZipService __ZipService;
    private readonly IZstdFileOpener __ZstdFileOpener;
    /// <summary>
    /// Set only when SetSource opens a zip archive, so Dispose can release it; it stays null for
    /// plain and zstd sources.
    /// </summary>
    private IZipArchive __Archive;

    #endregion


    #region Properties

    public override ProcessType Type => ProcessType.Restore;

    #endregion


    #region Constructors

    public RestoreProcess(
        ILogger<BaseProcess<RestoreSettings>> logger,
        IFileInfoService fileInfoService,
        ImageService imageService,
        IFilesService filesService,
        IZipService zipService,
        IZstdFileOpener zstdFileOpener,
        BaseProcessParam baseProcessParam,
        IProcessOperationTelemetryFactory telemetryFactory)
        : base(logger, baseProcessParam, telemetryFactory.Create(ProcessType.Restore))
    {
        __FileInfoService = fileInfoService;
        __ImageService = imageService;
        __FilesService = filesService;
        __ZipService = zipService;
        __ZstdFileOpener = zstdFileOpener;
    }

    #endregion


    #region Public Methods

    protected override async Task<ProcessResult> RunInternal(CancellationToken token)
    {
        // Nothing is skipped when ProcessedBytes is zero or the source is neither zip nor zstd.
        await ReadArchiveToOffset(ProcessedBytes, token);

        // The source view starts at 0 while the target view starts at ByteOffset, both limited to
        // BytesCount; alignment is computed at the target position ByteOffset + ProcessedBytes.
        var result = await __ImageService.RunImage(
            new BoundedReadable(Source, 0, RangeSettings.BytesCount),
            new BoundedWritable(Target, RangeSettings.ByteOffset, RangeSettings.BytesCount),
            GetProcessIOParameters(__AlignmentService.CalculateAlignment(Target, RangeSettings.ByteOffset + ProcessedBytes)),
            Settings.HashSettings,
            Statistics,
            CurrentProcessEntity.Hash,
            token);

        return result;
    }

    public override IDevice SetTarget()
    {
        var targetId = SourceTargetSettings.TargetId.FromNameId<DeviceId>();
        var disk = DeviceService.GetDisk(targetId, OpenMode.ReadWrite);
        __Logger.LogInformation("Target set => success");

        return disk;
    }

    public override IFile SetSource()
    {
        var sourceId = SourceTargetSettings.SourceId.FromNameId<FileId>();
        // A missing file throws before anything is opened, so no archive or stream is left to
        // dispose.
        if (!__FilesService.IsFileExist(sourceId))
        {
            throw new FileNotFoundException(sourceId.Path);
        }

        IFile source = null;
        // The zip check wins: a zip source is never also wrapped as zstd, and the zstd reader
        // wraps the already opened plain file.
        if (Settings.ForceIsZip || __FileInfoService.IsZip(sourceId.Path))
        {
            __Archive = __ZipService.OpenArchive(sourceId, OpenMode.ReadOnly);
            source = __Archive.OpenEntryForRead();
        }
        else
        {
            source = __FilesService.OpenFile(sourceId, OpenMode.ReadOnly);
            if (Settings.ForceIsZstd || __FileInfoService.IsZstd(sourceId.Path))
            {
                source = __ZstdFileOpener.Open(source);
            }
        }

        __Logger.LogInformation("Source set => success");
        return source;
    }

    private async Task ReadArchiveToOffset(long offset, CancellationToken token)
    {
        if (offset == 0)
        {
            return;
        }

        // Only IFile sources are read forward; any other source returns at once.
        if (Source is not IFile file)
        {
            return;
        }

        bool isZip = Settings.ForceIsZip || __FileInfoService.IsZip(file.NameId.Path);
        bool isZstd = Settings.ForceIsZstd || __FileInfoService.IsZstd(file.NameId.Path);
        if (!isZip && !isZstd)
        {
            return;
        }

        // The 2 MiB buffer is reused on every pass, which is safe because each read is awaited
        // before the next starts.
        const int bufferSize = 1024 * 1024 * 2;
        var buffer = new byte[bufferSize];
        long position = 0;
        int percent = -1;

        __Preprocessing.PreprocessingType = PreprocessingType.ReadingArchive;

        try
        {
            // Cancellation ends the loop quietly without an exception, leaving position short of
            // offset.
            while (position < offset && !token.IsCancellationRequested)
            {
                var toRead = (int)Math.Min(buffer.Length, offset - position);
                // The synchronous read runs on a pool thread and always reads from the running
                // position, not from where an earlier read stopped.
                var read = await Task.Run(() => file.Read(buffer.AsSpan(0, toRead), position));

                // A read of zero or less before reaching offset means the source ended early; when
                // both flags are set, the zip error is thrown.
                if (read <= 0)
                {
                    if (isZip)
                    {
                        throw new ZipCorruptedException(Str.Get("ZipFileCorruptedReadError"));
                    }

                    if (isZstd)
                    {
                        throw new ZstdCorruptedException(Str.Get("ZstdFileCorruptedReadError"));
                    }

                    throw new IOException(Str.Get("FileCorruptedReadError"));
                }

                position += read;
                // With offset 10 MiB, after the first 2 MiB read the value is 20, and the text
                // only changes when the whole percentage changes.
                int currentPercent = (int)((position * 100) / offset);
                if (currentPercent != percent)
                {
                    percent = currentPercent;
                    __Preprocessing.ProgressText = $"{percent}%";
                }
            }
        }
        finally
        {
            // Runs even when a read throws, so the preprocessing state never stays on
            // ReadingArchive.
            __Preprocessing.PreprocessingType = PreprocessingType.None;
            __Preprocessing.ProgressText = null;
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        __ImageService.Dispose();
        // Released after the image service; it is null when the source was not a zip.
        __Archive?.Dispose();
    }

    protected override bool RunPreValidation(IClient client)
    {
        var targetDeviceId = SourceTargetSettings.TargetId.FromNameId<DeviceId>();
        var sourceFileId = SourceTargetSettings.SourceId.FromNameId<FileId>();

        if (!__ProcessSettingsValidator.CheckBackupRestoreSameDevice(DeviceService, targetDeviceId, sourceFileId))
        {
            client.Message(Domain.Entities.UserInteraction.MessageType.Error, Str.Get("Restore_CannotRestoreFromTheSameDisk"));
            return false;
        }

        return true;
    }

    protected override bool RunValidation(IClient client)
    {
        // A false result from any step below stops validation, and the steps run in this order.
        if (!__ProcessSettingsValidator.SetRangeSettingBytesCountIfZero(Settings, Target, client, false))
        {
            return false;
        }

        // A range longer than the source is replaced by one with the same offset and flag but a
        // byte count equal to the source size.
        if (RangeSettings.BytesCount > Source.SizeInBytes)
        {
            Settings.RangeSettings = new Common.Interfaces.Process.RangeSettings()
            {
                ByteOffset = RangeSettings.ByteOffset,
                BytesCount = Source.SizeInBytes,
                IsDiskRangedChanged = RangeSettings.IsDiskRangedChanged
            };
        }

        if (!__ProcessSettingsValidator.ValidateRangeSettings(Target, RangeSettings, Client, false))
        {
            return false;
        }

        if (!__ProcessSettingsValidator.IsTargetDriveSizeValid(Settings, Source, Target, client, ProcessType.Restore))
        {
            return false;
        }

        return true;
    }

    protected override Dictionary<string, string> GetProcessStartedPayload()
    {
        // The payload uses the target name and the extension of the source file.
        return new ProcessStartedPayloadBuilder(DeviceService).BuildRestoreSettings(
            Settings,
            Target.NameId,
            __FileInfoService.GetFileExtension(Source.NameId as FileId));
    }
    #endregion
}
