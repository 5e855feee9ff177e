/*
 * Holds backup settings: optional hash settings and required target file settings. The extensions
 * decide whether the target is ZIP or zstd, from an explicit flag or from the file info service
 * checking the target path.
 */
using Microsoft.Extensions.DependencyInjection;
using SelmeZa.BL.Settings;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;

namespace SelmeZa.BL.Backup;

public class BackupSettings : BaseSettings, IWithHashSettings
{
    public HashSettings? HashSettings { get; set; }
    public required BackupTargetFilesSettings BackupTargetFilesSettings { get; set; }
}

public static class BackupSettingsExtensions
{
    /// <summary>
    /// The flag short-circuits, so the path is inspected only when IsZip is false.
    /// </summary>
    public static bool IsZipTarget(this BackupSettings settings, IFileInfoService fileInfoService)
    {
        var fileId = settings.SourceTargetSettings.TargetId.FromNameId<FileId>();
        return settings.BackupTargetFilesSettings.IsZip || fileInfoService.IsZip(fileId.Path);
    }

    /// <summary>
    /// Same rule as IsZipTarget, using the zstd flag and check.
    /// </summary>
    public static bool IsZstdTarget(this BackupSettings settings, IFileInfoService fileInfoService)
    {
        var fileId = settings.SourceTargetSettings.TargetId.FromNameId<FileId>();
        return settings.BackupTargetFilesSettings.IsZstd || fileInfoService.IsZstd(fileId.Path);
    }
}
