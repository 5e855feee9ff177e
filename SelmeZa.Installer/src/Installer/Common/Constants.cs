/*
 * Holds installer-wide settings as mutable static fields: product and publisher text, the archive
 * file name, a three-second timeout, a disk space requirement, and two folder paths built under
 * the current user's application data folders.
 */
using System;
using System.IO;

namespace SelmeZa.Installer.Common;

public static class Constants
{
    public static TimeSpan FakeInstallTimeout = TimeSpan.FromSeconds(3);

    public static string AppName = "SelmeZa";

    public static string ArtifactFileName = "mdrive_app.zip";

    public static string PublisherName = "Torvirix Technology";

    public static string InstallerName = "SelmeZaSetup";

    public static string AppDescription = "Parallel drive operations: backup, clone, erase";

    public static string ContactEmail = "selmeza@torvirix.example";

    public static string LocalApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

    /// <summary>
    /// Resolves SpecialFolder.ApplicationData, the per-user roaming folder, so AppDataPath lands in
    /// the roaming profile while AppPath uses the local one.
    /// </summary>
    public static string CommonApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

    /// <summary>
    /// Static initializers run in textual order, so this must stay below LocalApplicationDataPath;
    /// placed above it, Path.Combine would get null and throw.
    /// </summary>
    public static string AppPath = Path.Combine(LocalApplicationDataPath, "SelmeZa");

    public static string AppDataPath = Path.Combine(CommonApplicationDataPath, "SelmeZa");

    public static string Description = "Parallel drive operations: backup, clone, erase";

    /// <summary>
    /// Evaluated as int, 209,715,200 bytes (200 MiB), which fits before widening to long.
    /// </summary>
    public static long RequiredSpaceInBytes = 200 * 1024 * 1024;
}
