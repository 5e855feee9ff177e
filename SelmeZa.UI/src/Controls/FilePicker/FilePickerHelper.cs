/*
 * Shows one of three file-selector dialogs and passes the dialog's result pair back unchanged. A
 * static flag shared by all three methods lets only one dialog run at a time. The flag is set
 * before awaiting the dialog and cleared in a finally block.
 */
using System.Threading.Tasks;
using Avalonia.Controls;

namespace SelmeZa.UI.Controls.FilePicker;

public static class FilePickerHelper
{
    /// <summary>
    /// Shared by all three pickers. It is not synchronized, so it guards only against overlapping
    /// calls on a single thread.
    /// </summary>
    private static bool __IsOpen;

    public static async Task<(bool isCanceled, string path)>
        ShowFilePickerAsync(Window? owner = null, string? initialPath = null)
    {
        // While any picker is open, this returns at once with false and a null path, and no dialog
        // is shown.
        if (__IsOpen)
        {
            return (false, null!);
        }

        __IsOpen = true;
        try
        {
            var dlg = new CustomFileSelectorWindow(FilePickerMode.Restore, "*.*", null);
            var (ok, path) = await dlg.ShowDialogAsync(owner!, initialPath, null);
            return (ok, path);
        }
        finally
        {
            // Clearing the flag in finally frees it even when the dialog throws.
            __IsOpen = false;
        }
    }

    public static async Task<(bool isCanceled, string path)>
        ShowDirectoryPickerAsync(Window? owner = null, string? initialPath = null, string? extension = null)
    {
        if (__IsOpen)
        {
            return (false, null!);
        }

        __IsOpen = true;
        try
        {
            var dlg = new CustomFileSelectorWindow(FilePickerMode.Backup, extension, null);
            var (ok, path) = await dlg.ShowDialogAsync(owner!, initialPath, extension);
            return (ok, path);
        }
        finally
        {
            __IsOpen = false;
        }
    }

    public static async Task<(bool isCanceled, string path)>
        ShowSaveFilePickerAsync(Window owner, SaveFilePickerOptions options)
    {
        if (__IsOpen)
        {
            return (false, null!);
        }

        __IsOpen = true;
        try
        {
            var dlg = new CustomFileSelectorWindow(FilePickerMode.Backup, options.Extension, options.Title);

            var blocked = options.BlockedDrive;
            if (blocked is not null)
            {
                // Runs before the dialog is shown, so the drive is already restricted when the
                // window opens.
                dlg.ViewModel.BlockDrive(blocked.Root, blocked.Hint);
            }

            var (ok, path) = await dlg.ShowDialogAsync(owner, options.InitialFilePath, options.Extension);
            return (ok, path);
        }
        finally
        {
            __IsOpen = false;
        }
    }
}
