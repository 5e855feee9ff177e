using Avalonia.Controls;
using Avalonia.Platform.Storage;

namespace SelmeZa.UI.Controls.FilePicker;

/// <summary>
/// Picks a file through the system's file dialog: an existing file to restore from, or a new
/// file to back up or save to. A path on a blocked drive is refused with the drive's hint.
/// </summary>
public class CustomFileSelectorWindow(FilePickerMode mode, string? extension, string? title)
{
    public FileSelectorViewModel ViewModel { get; } = new();

    public async Task<(bool ok, string path)> ShowDialogAsync(Window owner, string? initialPath, string? defaultExtension)
    {
        var storage = (owner ?? (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow)?.StorageProvider;
        if (storage == null)
            return (false, null!);

        var folder = string.IsNullOrEmpty(initialPath) ? null : await storage.TryGetFolderFromPathAsync(Path.GetDirectoryName(initialPath) ?? initialPath);
        var filter = string.IsNullOrEmpty(extension) || extension == "*.*" ? null : new[] { new FilePickerFileType(extension) { Patterns = [$"*{extension.TrimStart('*')}"] } };

        IStorageItem? picked = mode == FilePickerMode.Restore
            ? (await storage.OpenFilePickerAsync(new FilePickerOpenOptions { Title = title, SuggestedStartLocation = folder, FileTypeFilter = filter })).FirstOrDefault()
            : await storage.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = title,
                SuggestedStartLocation = folder,
                SuggestedFileName = Path.GetFileName(initialPath),
                DefaultExtension = defaultExtension ?? extension,
                FileTypeChoices = filter
            });

        var path = picked?.TryGetLocalPath();
        if (path == null)
            return (false, null!);

        if (ViewModel.BlockedRoot != null && path.StartsWith(ViewModel.BlockedRoot, StringComparison.OrdinalIgnoreCase))
        {
            await App.ShowError(ViewModel.BlockedHint ?? "");
            return (false, null!);
        }

        return (true, path);
    }

    public class FileSelectorViewModel
    {
        public string? BlockedRoot { get; private set; }
        public string? BlockedHint { get; private set; }

        public void BlockDrive(string root, string hint)
        {
            BlockedRoot = root;
            BlockedHint = hint;
        }
    }
}
