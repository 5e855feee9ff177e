/*
 * Backs a backup-destination picker: it holds the compression format, the split option and its
 * size, derives the file extension and save-dialog options from them, and tracks the chosen output
 * path. Format changes go through SelectedFormat and split changes through OnIsSplitChanged, and
 * both end in Update, which rewrites Extension, swaps the old extension in ChosenFilePath and then
 * rebuilds the save options. A file is picked either through the Avalonia storage provider's save
 * dialog or through a custom WinPE picker. Both routes normalize the path, decide whether the name
 * was chosen by the user and record its folder as recent. Stored recent settings seed the state in
 * the constructor, and SaveSettings writes it back; Zstd and splitting are kept mutually
 * exclusive.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB.ProcessSettings;
using SelmeZa.Infrastructure.Services.LiteDB;

namespace SelmeZa.UI.Controls.FilePicker;

public partial class BackupTargetPickerViewModel : SourceTargetFilePickerBase
{
    private readonly IFileOperation __FileOperation;
    [ObservableProperty] private FilePickerSaveOptions __FilePickerSaveOptions = new();
    [ObservableProperty] private bool __IsSplit;
    [ObservableProperty] private int __SplitSize = 25;
    [ObservableProperty] private string __Extension = "";
    /// <summary>
    /// Set when the picked file name differs from the suggested one; while false,
    /// UpdateFilePathFromDeviceInfo may rename the file after a device change.
    /// </summary>
    [ObservableProperty] private bool __IsFileChooseByUser;
    [ObservableProperty] private string __SplitSizeSuffix;

    public CompressionMethod CompressionFormat => SelectedFormat;

    /// <summary>
    /// Each of the three format flags acts like a radio button: setting true selects its format,
    /// and setting false is ignored, so one flag is always true.
    /// </summary>
    public bool IsZip
    {
        get { return __SelectedFormat == CompressionMethod.ZLIB; }
        set { if (value) SelectedFormat = CompressionMethod.ZLIB; }
    }

    public bool IsZstd
    {
        get { return __SelectedFormat == CompressionMethod.ZSTD; }
        set { if (value) SelectedFormat = CompressionMethod.ZSTD; }
    }
    /// <summary>
    /// Re-raised from the SelectedFormat setter so the tooltip follows the Zstd choice.
    /// </summary>
    public string SplitTooltip => IsZstd ? StringConstants.Backup_Split_Zstd_Tooltip : StringConstants.Backup_Split_Tooltip;

    public bool IsRaw
    {
        get { return __SelectedFormat == CompressionMethod.NO_COMPRESSION; }
        set { if (value) SelectedFormat = CompressionMethod.NO_COMPRESSION; }
    }

    private CompressionMethod __SelectedFormat = CompressionMethod.ZLIB;
    private CompressionMethod SelectedFormat
    {
        get => __SelectedFormat;
        set
        {
            // Returning early on an unchanged value also skips Update, which is why the
            // constructor calls Update itself.
            if (__SelectedFormat == value) return;

            __SelectedFormat = value;
            // Zstd cannot be split; clearing IsSplit runs OnIsSplitChanged(false), which already
            // calls Update once before the call below.
            if (__SelectedFormat == CompressionMethod.ZSTD && IsSplit)
                IsSplit = false;
            OnPropertyChanged(nameof(IsZip));
            OnPropertyChanged(nameof(IsZstd));
            OnPropertyChanged(nameof(IsRaw));
            OnPropertyChanged(nameof(CompressionFormat));
            OnPropertyChanged(nameof(SplitTooltip));
            Update();
        }
    }

    public BackupTargetPickerViewModel(
        DatabaseContext context,
        IStartupArguments startupArguments,
        IFileOperation fileOperation,
        IDirectoriesService directoriesService,
        IWinPEService winPEService)
        : base(context.RecentSettings, Str.Get("Backup_Choose_Destination"), fileOperation, directoriesService, winPEService)
    {
        __FileOperation = fileOperation;
        var settings = __RecentSettingsRepository.Get()!.BackupProcessSettings;
        // IsZip is tested first, so if both stored flags are true, ZLIB wins.
        SelectedFormat = settings.IsZip ? CompressionMethod.ZLIB : settings.IsZstd ? CompressionMethod.ZSTD : CompressionMethod.NO_COMPRESSION;
        IsSplit = settings.IsSplit;
        SplitSize = settings.SplitSize;
        // Falls back to a "GB" suffix unless a positive multiplier was passed at startup.
        SplitSizeSuffix = startupArguments.NumericMultiplier > 0 ? SizeHelper.GetByteSuffix(startupArguments.NumericMultiplier) : "GB";
        if (IsZstd && IsSplit) IsSplit = false;

        // Extension is still empty at this point, so the first UpdateExtension sets it without
        // touching ChosenFilePath.
        Update();

        // Up to three recent folders are restored; missing slots become empty strings.
        RecentDirectory1Path = settings.RecentFolders.ElementAtOrDefault(0) ?? "";
        RecentDirectory2Path = settings.RecentFolders.ElementAtOrDefault(1) ?? "";
        RecentDirectory3Path = settings.RecentFolders.ElementAtOrDefault(2) ?? "";
    }

    protected sealed override void Update()
    {
        UpdateExtension();
        UpdateFilePickerSaveOptions();
    }

    private void UpdateExtension()
    {
        var newExConst = SelectedFormat switch
        {
            CompressionMethod.ZLIB => ".zip",
            CompressionMethod.ZSTD => ".zst",
            _ => ".raw"
        };

        var newEx = newExConst;
        // A split backup gets a first-part suffix, e.g. ZLIB with split gives ".zip.001".
        if (__IsSplit)
            newEx += ".001";

        var prevEx = Extension;
        Extension = newEx;

        // Swaps the old extension for the new one in the current path, e.g. "x.zip" becomes
        // "x.zip.001" when split is turned on; skipped while no extension was set yet.
        if (prevEx.HasText())
            ChosenFilePath = ChosenFilePath.Replace(prevEx!, newEx);
    }

    private void UpdateFilePickerSaveOptions()
    {
        FilePickerSaveOptions.Title = Str.Get("Backup_Select_File_Caption");
        FilePickerSaveOptions.DefaultExtension = Extension;
        FilePickerSaveOptions.FileTypeChoices =
        [
            new FilePickerFileType("Backup")
            {
                Patterns = ["*" + Extension]
            }
        ];
        // Suggests a name built from the selected device, or the localized default name.
        FilePickerSaveOptions.SuggestedFileName = GetChosenFilePickerFileName();
        FilePickerSaveOptions.ShowOverwritePrompt = false;
    }

    protected override async Task HandleNormalFileSelection(TopLevel topLevel, string filePickerText, bool isFolder)
    {
        if (topLevel?.StorageProvider == null)
            throw new InvalidOperationException("Storage provider is not available.");

        var storageProvider = topLevel.StorageProvider;
        var options = FilePickerSaveOptions;

        if (options != null)
        {
            options.SuggestedStartLocation = await GetPath(storageProvider, filePickerText, isFolder);

            // Keeps the user's own file name when a real file is chosen and it was typed by the
            // user; otherwise the device-based suggestion from UpdateFilePickerSaveOptions stays.
            if (!IsChosenFilePickerEmptyFile && IsFileChooseByUser)
                options.SuggestedFileName = System.IO.Path.GetFileName(ChosenFilePath);

            var file = await storageProvider.SaveFilePickerAsync(options);
            if (file != null)
            {
                IsChosenFilePickerEmptyFile = false;
                // Strips any repeated extension the dialog returned before storing the path.
                string newFilePath = FixAvaloniaExtensionBug(file.Path.LocalPath, Extension);
                ChosenFilePath = newFilePath;

                var fileNameWithoutExtension = System.IO.Path.GetFileName(ChosenFilePath)?.ToLower();
                if (fileNameWithoutExtension != null)
                {
                    // Assumes the name ends with Extension: "backup.zip" (10 chars) minus ".zip"
                    // (4) gives 6, so the stem is "backup".
                    var indexOfDot = fileNameWithoutExtension.Length - Extension!.Length;
                    if (indexOfDot > 0)
                    {
                        var fileNameWithoutExt = fileNameWithoutExtension[..indexOfDot];
                        // Marks the name as user-chosen only when its stem differs from the
                        // suggested name, compared case-insensitively.
                        IsFileChooseByUser = options.SuggestedFileName?.ToLower() != fileNameWithoutExt;
                    }
                    else IsFileChooseByUser = false;
                }

                var dirName = System.IO.Path.GetDirectoryName(newFilePath);
                if (dirName.HasText()) UpdateRecentFolders(dirName);
            }
        }
    }

    protected override async Task HandleWinPEFileSelection(TopLevel topLevel, string filePickerText, bool isFolder)
    {
        try
        {
            var wndw = topLevel as Window;
            string initialFilePath = GetWinPEInitialFilePath(filePickerText, isFolder);
            // Only a successful pick with a non-empty path is processed; cancelling leaves the
            // state unchanged.
            var (success, selectedFilePath) = await FilePickerHelper.ShowDirectoryPickerAsync(wndw, initialFilePath, Extension);
            if (success && selectedFilePath.HasText()) await ProcessSelectedPathForWinPE(selectedFilePath);
        }
        catch (Exception e)
        {
            // Failures are logged and shown in a dialog, not rethrown.
            __Logger.LogWarning("Custom selector failed: {Message}", e.Message);
            await __DialogService.ShowError("Failed to select a backup location.");
        }
    }

    private string GetWinPEInitialFilePath(string filePickerText, bool isFolder)
    {
        if (filePickerText.HasText())
        {
            // Text naming a folder gets the suggested file name and the extension appended.
            if (isFolder || __FileOperation.IsDirectoryExistsFast(filePickerText))
                return System.IO.Path.Combine(filePickerText, GetChosenFilePickerFileName() + Extension);
        }

        // Other text is used as it stands, unless the base class reports it as the default value.
        if (filePickerText.HasText() && !IsDefaultValue(filePickerText))
            return filePickerText;

        // Falls back to the WinPE start folder combined with the suggested name.
        return System.IO.Path.Combine(__WinPEService.GetInitialPathForWinPE(), GetChosenFilePickerFileName() + Extension);
    }

    private async Task ProcessSelectedPathForWinPE(string filePath)
    {
        try
        {
            IsChosenFilePickerEmptyFile = false;
            string normalizedPath = FixAvaloniaExtensionBug(filePath, Extension);
            ChosenFilePath = normalizedPath;

            var fileName = System.IO.Path.GetFileName(normalizedPath).ToLower();
            int indexOfDot = fileName.Length - Extension!.Length;
            // Applies the same user-chosen rule as the normal dialog in one expression: true only
            // when the stem differs from the suggested name.
            IsFileChooseByUser = indexOfDot > 0 && indexOfDot <= fileName.Length
                                 && FilePickerSaveOptions?.SuggestedFileName?.ToLower() != fileName[..indexOfDot];

            var directory = System.IO.Path.GetDirectoryName(normalizedPath);
            if (directory.HasText()) UpdateRecentFolders(directory);
        }
        catch (Exception ex)
        {
            await __DialogService.ShowError($"Error processing selected location: {ex.Message}");
        }
    }

    private string FixAvaloniaExtensionBug(string filePath, string? ext)
    {
        var result = filePath;
        // Repeats while the path ends with the extension twice, so "b.zip.zip.zip" with ".zip"
        // becomes "b.zip"; a null extension leaves the path unchanged.
        while (ext != null && result.EndsWith(ext + ext))
            result = result[..^ext.Length];

        return result;
    }

    public void SaveSettings()
    {
        __RecentSettingsRepository.Update(settings =>
        {
            settings.BackupProcessSettings.IsZip = IsZip;
            settings.BackupProcessSettings.IsZstd = IsZstd;
            settings.BackupProcessSettings.IsSplit = IsSplit;
            settings.BackupProcessSettings.SplitSize = SplitSize;
            // The folder of the current path is pushed into the recent slots before the three
            // slots are stored.
            UpdateRecentFolders(System.IO.Path.GetDirectoryName(ChosenFilePath));
            settings.BackupProcessSettings.RecentFolders = new List<string> { RecentDirectory1Path, RecentDirectory2Path, RecentDirectory3Path };
        });
    }

    protected string GetChosenFilePickerFileName()
    {
        // Produces Model_Serial_ followed by the local date as yyyy-MM-dd.
        if (SelectedDevice != null)
            return $"{SelectedDevice.Model}_{SelectedDevice.Serial}_{DateTime.Now:yyyy-MM-dd}";

        return Str.Get("Backup");
    }

    public void UpdateFilePathFromDeviceInfo(DeviceInfo? devInfo)
    {
        if (devInfo == null) return;
        SelectedDevice = devInfo;
        var currentSuggestedFilename = GetChosenFilePickerFileName();
        FilePickerSaveOptions.SuggestedFileName = currentSuggestedFilename;

        // With no selection yet, the path is prefilled from the first recent folder, but only if
        // that folder exists; otherwise it stays empty.
        if (!HasSelected())
        {
            if (RecentDirectory1Path.HasText() && __FileOperation.IsDirectoryExistsFast(RecentDirectory1Path))
            {
                IsChosenFilePickerEmptyFile = false;
                ChosenFilePath = System.IO.Path.Combine(RecentDirectory1Path, currentSuggestedFilename + Extension);
            }

            return;
        }

        if (!IsFileChooseByUser)
        {
            var dir = System.IO.Path.GetDirectoryName(ChosenFilePath);
            IsChosenFilePickerEmptyFile = false;
            ChosenFilePath = System.IO.Path.Combine(dir ?? "", currentSuggestedFilename + Extension);
        }
    }

    partial void OnIsSplitChanged(bool value)
    {
        // Turning split on under Zstd is reverted at once; the revert re-enters this handler with
        // false and reaches Update there.
        if (IsZstd & value) IsSplit = false;
        else Update();
    }

    partial void OnSplitSizeChanged(int oldValue, int newValue)
    {
        // Values below 1 are rejected by restoring the previous size; that assignment re-enters
        // this handler with a valid value.
        if (newValue < 1) SplitSize = oldValue;
    }
}
