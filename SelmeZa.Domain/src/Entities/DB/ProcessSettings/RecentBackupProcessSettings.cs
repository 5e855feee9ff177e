/*
 * Remembered options for a backup run, adding archive format flags, split size, hash type and
 * recent folders to the shared range and shutdown settings.
 */
namespace SelmeZa.Domain.Entities.DB.ProcessSettings;

public class RecentBackupProcessSettings : RecentProcessSettings
{
    public bool IsZip { get; set; }
    public bool IsZstd { get; set; }
    public bool IsSplit { get; set; }
    public int SplitSize { get; set; }
    public IReadOnlyList<string> RecentFolders { get; set; }
    public DigestType HashType { get; set; }
    
    public override RecentBackupProcessSettings Clone()
    {
        return new RecentBackupProcessSettings
        {
            RangeStart = RangeStart,
            RangeEnd = RangeEnd,
            SaveRange = SaveRange,
            IsZip = IsZip,
            IsZstd = IsZstd,
            IsSplit = IsSplit,
            SplitSize = SplitSize,
            HashType = HashType,
            RecentFolders = new List<string>(RecentFolders),
            ShutdownOnSuccess = ShutdownOnSuccess
        };
    }
}
