/*
 * Builds a Windows shortcut through the shell-link COM interfaces, setting description, target,
 * working directory and the first icon in iconPath, then saves it to shortcutPath through
 * IPersistFile.
 */
namespace SelmeZa.Installer.Helpers;

public class ShortcutHelper
{
    public void CreateShortcut(string shortcutPath, string targetPath, string description, string workingDirectory, string iconPath) {
        IShellLink shortcut = (IShellLink)new ShellLink();
        shortcut.SetDescription(description);
        shortcut.SetPath(targetPath);
        shortcut.SetWorkingDirectory(workingDirectory);
        shortcut.SetIconLocation(iconPath, 0);

        if (shortcut is System.Runtime.InteropServices.ComTypes.IPersistFile file) {
            file.Save(shortcutPath, false);
        }
    }
}
