using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;
using SelmeZa.Infrastructure.Services.LiteDB;
using SelmeZa.UI.Services;

namespace SelmeZa.UI.Controls.FilePicker;

/// <summary>
/// The file side of the Backup (target file) and Restore (source file) screens: the chosen path,
/// the three recent folders and the file dialog (a normal one, or the app's own under WinPE).
/// </summary>
public abstract partial class SourceTargetFilePickerBase : ObservableObject
{
    protected readonly ILogger __Logger = ApplicationServiceLocator.GetService<ILogger<SourceTargetFilePickerBase>>();
    protected readonly IDialogService __DialogService = ApplicationServiceLocator.GetService<IDialogService>();
    protected readonly ProcessesRecentSettingsRepository __RecentSettingsRepository;
    protected readonly IFileOperation __FileOperationService;
    protected readonly IDirectoriesService __DirectoriesService;
    protected readonly IWinPEService __WinPEService;
    protected readonly string __DefaultFilePath;

    [ObservableProperty] private string __ChosenFilePath;
    [ObservableProperty] private bool __IsChosenFilePickerEmptyFile = true;
    [ObservableProperty] private string __RecentDirectory1Path = "";
    [ObservableProperty] private string __RecentDirectory2Path = "";
    [ObservableProperty] private string __RecentDirectory3Path = "";
    [ObservableProperty] private DeviceInfo __SelectedDevice;

    public event Action<string> FilePathChanged;

    protected SourceTargetFilePickerBase(
        ProcessesRecentSettingsRepository recentSettingsRepository,
        string defaultFilePath,
        IFileOperation fileOperation,
        IDirectoriesService directoriesService,
        IWinPEService winPEService)
    {
        __RecentSettingsRepository = recentSettingsRepository;
        __DefaultFilePath = defaultFilePath;
        __FileOperationService = fileOperation;
        __DirectoriesService = directoriesService;
        __WinPEService = winPEService;
        __ChosenFilePath = defaultFilePath;
    }

    protected abstract void Update();

    protected abstract Task HandleNormalFileSelection(TopLevel topLevel, string filePickerText, bool isFolder);

    protected abstract Task HandleWinPEFileSelection(TopLevel topLevel, string filePickerText, bool isFolder);

    /// <summary>
    /// Opens the file dialog for the picker's window, starting at the typed path.
    /// </summary>
    [RelayCommand]
    public async Task SelectFile(Control owner)
    {
        Update();
        var topLevel = TopLevel.GetTopLevel(owner);
        var text = ChosenFilePath ?? string.Empty;
        if (__WinPEService?.IsRunningInWinPE() == true)
            await HandleWinPEFileSelection(topLevel, text, false);
        else
            await HandleNormalFileSelection(topLevel, text, false);
    }

    public bool HasSelected() => !IsChosenFilePickerEmptyFile && ChosenFilePath.HasText() && !IsDefaultValue(ChosenFilePath);

    public bool IsDefaultValue(string path) => path == __DefaultFilePath;

    /// <summary>
    /// The folder of the typed path when it exists, else the user's documents.
    /// </summary>
    protected async Task<IStorageFolder> GetPath(IStorageProvider storageProvider, string filePickerText, bool isFolder)
    {
        string folder = null;
        if (filePickerText.HasText() && !IsDefaultValue(filePickerText))
            folder = isFolder ? filePickerText : Path.GetDirectoryName(filePickerText);
        if (!folder.HasText() || !Directory.Exists(folder))
            folder = RecentDirectory1Path.HasText() && Directory.Exists(RecentDirectory1Path)
                ? RecentDirectory1Path
                : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        return folder.HasText() ? await storageProvider.TryGetFolderFromPathAsync(folder) : null;
    }

    /// <summary>
    /// Puts the folder first in the recent list, keeping three distinct entries.
    /// </summary>
    public void UpdateRecentFolders(string folderPath)
    {
        if (!folderPath.HasText()) return;

        var folders = new[] { folderPath, RecentDirectory1Path, RecentDirectory2Path, RecentDirectory3Path }
            .Where(it => it.HasText())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(3)
            .ToList();
        RecentDirectory1Path = folders.ElementAtOrDefault(0) ?? "";
        RecentDirectory2Path = folders.ElementAtOrDefault(1) ?? "";
        RecentDirectory3Path = folders.ElementAtOrDefault(2) ?? "";
    }

    partial void OnChosenFilePathChanged(string value) => FilePathChanged?.Invoke(value);
}
