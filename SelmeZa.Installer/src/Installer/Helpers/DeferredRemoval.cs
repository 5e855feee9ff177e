/*
 * Writes a hidden batch script that waits, force-deletes the running executable, optionally
 * removes a folder tree, then deletes itself, and starts it so the deletion happens after this
 * process has exited.
 */
using System.Diagnostics;
using System.IO;
using System.Text;

namespace SelmeZa.Installer.Helpers;

public static class DeferredRemoval
{
    public static void DeleteCurrentExecutable(string appDataPath) {
        try {
            var delayTimeSeconds = 5;

            StringBuilder commands = new StringBuilder();

            var exePath = Process.GetCurrentProcess().MainModule?.FileName;

            var filePath = Path.GetTempFileName() + ".bat";

            commands.AppendLine("@echo off");
            // The ping run serves only as a delay, giving the current process time to exit and
            // release the lock on its file.
            commands.AppendLine($"ping 127.0.0.1 -4 -n {delayTimeSeconds}");
            commands.AppendLine($"del /f /q \"{exePath}\"");

            if (!string.IsNullOrWhiteSpace(appDataPath)) {
                commands.AppendLine($"rmdir /S /Q \"{appDataPath}\"");
            }

            // %0 is the script's own path, so the batch file removes itself as its last step.
            commands.AppendLine("del %0");

            File.WriteAllText(filePath, commands.ToString());

            Process.Start(
                new ProcessStartInfo {
                    FileName = filePath,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    UseShellExecute = true,
                }
            );
        }
        catch {
            // ignored
        }
    }
}
