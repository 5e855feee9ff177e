/*
 * Shows a save-file dialog and returns the chosen local path, or null on cancel or when no storage
 * provider is available. Under WinPE it uses the app's own picker seeded with folder, name and
 * extension combined; elsewhere it uses Avalonia's storage provider with a single file-type
 * filter. Both routes trim a doubled extension from the result.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using SelmeZa.Common.Interfaces;

namespace SelmeZa.UI.Controls.FilePicker;

public static class SaveFileDialogHelper
{
    public static async Task<string?> PickAsync(
    TopLevel topLevel,
    IWinPEService winPEService,
    string title,
    string folder,
    string fileName,
    string extension,
    string typeName)
    {
        if (winPEService.IsRunningInWinPE())
        {
            var (confirmed, selectedPath) = await FilePickerHelper.ShowSaveFilePickerAsync(
                topLevel as Window,
                new SaveFilePickerOptions
                {
                    InitialFilePath = Path.Combine(folder, fileName + extension),
                    Extension = extension,
                    Title = title,
                });

            return confirmed ? RemoveRepeatedExtension(selectedPath, extension) : null;
        }

        // A null topLevel also ends here with null.
        var storageProvider = topLevel?.StorageProvider;
        if (storageProvider is null)
            return null;

        // The start location may be null if the folder cannot be resolved.
        var options = new FilePickerSaveOptions
        {
            Title = title,
            SuggestedFileName = fileName,
            DefaultExtension = extension,
            ShowOverwritePrompt = true,
            SuggestedStartLocation = await storageProvider.TryGetFolderFromPathAsync(folder)
        };

        options.FileTypeChoices = new[]
        {
            new FilePickerFileType(typeName)
            {
                Patterns = new[] { $"*{extension}" }
            }
        };

        var result = await storageProvider.SaveFilePickerAsync(options);
        return result?.Path.LocalPath is string path
            ? RemoveRepeatedExtension(path, extension)
            : null;
    }

    /// <summary>
    /// For example, "data.CSV.csv" with ".csv" becomes "data.csv", since matching ignores case; a
    /// null or empty extension leaves the path unchanged.
    /// </summary>
    static string? RemoveRepeatedExtension(string? path, string? extension)
    {
        if (string.IsNullOrEmpty(extension))
            return path;

        // Each pass drops one extension, so "a.csv.csv.csv" also ends as "a.csv".
        while (path is not null && path.EndsWith(extension + extension, StringComparison.OrdinalIgnoreCase))
            path = path[..(path.Length - extension.Length)];

        return path;
    }
}
