/*
 * View model for choosing the image file a restore reads from. A selection comes either from the
 * platform storage provider or, under WinPE, from a helper dialog, and both paths end in
 * ProcessSelectedFile. That method records the path, asks IFileInfoService whether the file is zip
 * or zstd, and fills the image and compressed sizes. The chosen file's folder is then pushed into
 * a three-slot recent-folder list, which the constructor loads from stored restore settings and
 * SaveSettings writes back.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB.ProcessSettings;
using SelmeZa.Infrastructure.Services.LiteDB;
using SelmeZa.UI.Controls.Modal.BasePopups;
using System.Linq;

namespace SelmeZa.UI.Controls.FilePicker;

public partial class RestoreSourcePickerViewModel : SourceTargetFilePickerBase
{
    private readonly IFilesService __FilesService;
    private readonly IZipService __ZipService;
    private readonly IFileInfoService __FileInfoService;
    private readonly IZstdFileOpener __ZstdFileOpener;

    /// <summary>
    /// One options object is created here and then mutated by UpdateFilePickerOpenOptions and
    /// HandleNormalFileSelection; it is never replaced.
    /// </summary>
    [ObservableProperty] FilePickerOpenOptions filePickerOpenOptions = new();
    [ObservableProperty] bool isCompressed;
    /// <summary>
    /// Stays zero for uncompressed files, while ImageFileSize always holds the uncompressed image
    /// length.
    /// </summary>
    [ObservableProperty] long compressedSize;
    [ObservableProperty] long imageFileSize;

    public RestoreSourcePickerViewModel(
        DatabaseContext context,
        IFilesService filesService,
        IZipService zipService,
        IFileInfoService fileInfoService,
        IZstdFileOpener zstdFileOpener,
        IFileOperation fileOperation,
        IDirectoriesService directoriesService,
        IWinPEService winPEService)
        : base(
            context.RecentSettings,
            Str.Get("Restore_Select_File_To_Restore"),
            fileOperation,
            directoriesService,
            winPEService)
    {
        __FilesService = filesService;
        __ZipService = zipService;
        __FileInfoService = fileInfoService;
        __ZstdFileOpener = zstdFileOpener;

        RecentRestoreProcessSettings recentRestoreProcessSettings = __RecentSettingsRepository.Get().RestoreProcessSettings;
        // Slots with no stored folder become empty strings, so a stored list of one folder leaves
        // slots two and three blank.
        RecentDirectory1Path = recentRestoreProcessSettings.RecentFolders.ElementAtOrDefault(0) ?? "";
        RecentDirectory2Path = recentRestoreProcessSettings.RecentFolders.ElementAtOrDefault(1) ?? "";
        RecentDirectory3Path = recentRestoreProcessSettings.RecentFolders.ElementAtOrDefault(2) ?? "";
    }

    protected override void Update()
    {
        UpdateFilePickerOpenOptions();
    }

    private void UpdateFilePickerOpenOptions()
    {
        FilePickerOpenOptions.Title = Str.Get("Restore_Select_File_To_Restore");
        FilePickerOpenOptions.AllowMultiple = false;
        // The extension filter only narrows what the dialog lists; compression is decided later by
        // IFileInfoService, not by the extension.
        FilePickerOpenOptions.FileTypeFilter =
        [
            new FilePickerFileType("Restore")
            {
                Patterns =
                [
                    "*.zip",
                    "*.zst",
                    "*.001",
                    "*.raw",
                    "*.dd",
                    "*.img"
                ]
            }
        ];
    }

    protected override async Task HandleNormalFileSelection(
        TopLevel topLevel,
        string filePickerText,
        bool isFolder)
    {
        // A null topLevel or a missing provider throws instead of returning quietly.
        IStorageProvider? storageProvider = topLevel?.StorageProvider ?? throw new InvalidOperationException("Storage provider is not available.");

        if (FilePickerOpenOptions is not { } filePickerOpenOptions)
            return;

        // The dialog opens near whatever path the picker text currently points to.
        filePickerOpenOptions.SuggestedStartLocation = await GetPath(storageProvider, filePickerText, isFolder);

        // Set again because the shared options object may have been changed since Update ran.
        filePickerOpenOptions.AllowMultiple = false;

        var result =
            await storageProvider.OpenFilePickerAsync(
                filePickerOpenOptions);

        // Only the first file is used, and a cancelled dialog gives no entries, so the current
        // selection stays as it was.
        if (result is { Count: > 0 })
            await ProcessSelectedFile(result[0].Path.LocalPath);
    }

    protected override async Task HandleWinPEFileSelection(
        TopLevel topLevel,
        string filePickerText,
        bool isFolder)
    {
        try
        {
            // Typed text is used unless it is empty or still the default value; otherwise the
            // WinPE service supplies the start path.
            var path = filePickerText.HasText() && !IsDefaultValue(filePickerText)
                ? filePickerText
                : __WinPEService.GetInitialPathForWinPE();

            var (accepted, selectedPath) = await FilePickerHelper.ShowFilePickerAsync(topLevel as Window, path);
            if (accepted && selectedPath.HasText())
                await ProcessSelectedFile(selectedPath);
        }
        catch (Exception ex)
        {
            // ProcessSelectedFile handles its own errors, so this catch covers path lookup and the
            // dialog itself.
            __Logger.LogWarning($"Can't process file selection. Error => {ex}");
            await __DialogService.ShowError("Please choose another location and try again.");
        }
    }

    private async Task ProcessSelectedFile(string filePath)
    {
        try
        {
            // A missing file leaves the previous selection and sizes untouched.
            if (!File.Exists(filePath))
            {
                await __DialogService.ShowError("File not found: " + filePath);
                return;
            }

            IsChosenFilePickerEmptyFile = false;
            ChosenFilePath = filePath;

            bool isZip = __FileInfoService.IsZip(filePath);
            bool isZstd = __FileInfoService.IsZstd(filePath);
            // Both checks run, and the zip branch below is tried first, so zip wins if both report
            // true.
            IsCompressed = isZip || isZstd;

            if (isZip)
            {
                (long imageFileSize, long compressedSize) = GetZipSizes(new FileId(filePath));

                ImageFileSize = imageFileSize;
                CompressedSize = compressedSize;
            }
            else if (isZstd)
            {
                (long imageFileSize, long compressedSize) = GetZstdSizes(new FileId(filePath));

                ImageFileSize = imageFileSize;
                CompressedSize = compressedSize;
            }
            else
            {
                // ChosenFileSize re-reads the ChosenFilePath set above and opens the file again to
                // get its length; it gives 0 on an IO error.
                ImageFileSize = ChosenFileSize;
                CompressedSize = 0;
            }

            string folderPath = Path.GetDirectoryName(filePath);
            // GetDirectoryName gives null for a root path, and in that case no recent folder is
            // recorded.
            if (folderPath.HasText())
                UpdateRecentFolders(folderPath);
        }
        catch (Exception ex)
        {
            await __DialogService.ShowError("Error processing selected file: " + ex.Message);

            // Any failure resets all fields to their defaults, so a half-processed file never
            // stays selected.
            ImageFileSize = 0;
            CompressedSize = 0;
            IsCompressed = false;
            ChosenFilePath = __DefaultFilePath;
            IsChosenFilePickerEmptyFile = true;
        }
    }

    public void SaveSettings()
    {
        __RecentSettingsRepository.Update(settings =>
        {
            // The current folder is moved into the recent slots before the three slots are copied
            // into the stored settings.
            UpdateRecentFolders(Path.GetDirectoryName(ChosenFilePath));
            settings.RestoreProcessSettings.RecentFolders =
                [.. new[] { RecentDirectory1Path, RecentDirectory2Path, RecentDirectory3Path }];
        });
    }

    /// <summary>
    /// Computed on every read with no caching, so each access opens the file or archive again.
    /// </summary>
    public long ChosenFileSize
    {
        get
        {
            FileId chosenFile = new(ChosenFilePath);
            try
            {
                if (__FileInfoService.IsZip(ChosenFilePath))
                    return GetZipSizes(chosenFile).ImageFileSize;
                else if (__FileInfoService.IsZstd(ChosenFilePath))
                    return GetZstdSizes(chosenFile).ImageFileSize;
                else
                {
                    using var baseStream = __FilesService.OpenFile(chosenFile, OpenMode.ReadOnly);
                    return baseStream.SizeInBytes;
                }
            }
            catch (Exception ex) when (ex is IOException or ZipCorruptedException or ZstdCorruptedException)
            {
                return 0;
            }
        }
    }

    public (long ImageFileSize, long CompressedSize) GetZipSizes(FileId source)
    {
        // Both sizes come from the archive entry opened for read, without unpacking the data.
        using (var archive = __ZipService.OpenArchive(source, OpenMode.ReadOnly))
        using (var uncompressedBlockDeviceFile = archive.OpenEntryForRead())
            return (uncompressedBlockDeviceFile.SizeInBytes, uncompressedBlockDeviceFile.CompressedSize);
    }

    public (long ImageFileSize, long CompressedSize) GetZstdSizes(FileId source)
    {
        using (var baseStream = __FilesService.OpenRawFile(source, OpenMode.ReadOnly))
        {
            // The compressed size is the raw length on disk, and the image size comes from the
            // opened zstd stream; a 2 GB .zst that decodes to 8 GB gives (8 GB, 2 GB).
            long compressedSize = baseStream.SizeInBytes;
            using (var imageFileResult = __ZstdFileOpener.Open(baseStream))
                return (imageFileResult.SizeInBytes, compressedSize);
        }
    }
}
