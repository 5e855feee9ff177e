/*
 * Adds a string extension that returns the total size, in KiB, of all files under a directory and
 * its subdirectories.
 */
using System;
using System.IO;
using System.Linq;

namespace SelmeZa.Installer.Helpers;

public static class CommonExtensions
{
    public static long CalculateDirectorySize(this string? directoryPath) {
        try {
            if (String.IsNullOrWhiteSpace(directoryPath) || !Directory.Exists(directoryPath)) {
                return 0;
            }

            var directory = new DirectoryInfo(directoryPath);

            // Integer division truncates, so 5000 bytes gives 4; null, blank or missing paths and
            // any enumeration error give 0.
            return directory.EnumerateFiles("*", SearchOption.AllDirectories).Sum(file => file.Length) / 1024;
        }
        catch {
            return 0;
        }
    }
}
