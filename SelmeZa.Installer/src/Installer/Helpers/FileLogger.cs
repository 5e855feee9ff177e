/*
 * Appends timestamped lines to one log file shared by the whole process; Initialize must run
 * first, because until the path is set Log does nothing. A single lock serializes path changes and
 * writes, and write failures are swallowed so logging never throws.
 */
using System;
using System.IO;

namespace SelmeZa.Installer.Helpers;

public static class FileLogger
{
    private static string __FilePath = null!;
    private static readonly object Sync = new object();

    public static void Initialize(string filePath) {

        lock (Sync) {
            __FilePath = filePath;

            var directory = Path.GetDirectoryName(filePath);

            if (directory is not null && !Directory.Exists(directory)) {
                Directory.CreateDirectory(directory);
            }
        }
    }

    public static void Log(string message) {
        try {
            lock (Sync) {
                if (String.IsNullOrWhiteSpace(__FilePath)) {
                    return;
                }

                var formattedMessage = $"[{DateTime.Now:G}]: {message}";
                File.AppendAllText(__FilePath!, formattedMessage + System.Environment.NewLine);
            }
        }
        catch {
            // ignored
        }
    }
}
