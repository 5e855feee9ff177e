/*
 * Tells a file picker whether it serves a restore or a backup.
 */
namespace SelmeZa.UI.Controls.FilePicker;

public enum FilePickerMode
{
    Restore,
    Backup
}
