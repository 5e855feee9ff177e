/*
 * Remembered options for a restore run, adding recent folders, hash type and a mount-target flag
 * to the shared settings; Clone gives the copy its own folder list.
 */
namespace SelmeZa.Domain.Entities.DB.ProcessSettings;

public class RecentRestoreProcessSettings : RecentProcessSettings
{
    public IReadOnlyList<string> RecentFolders { get; set; }
    public DigestType HashType { get; set; }
    public bool IsMountTarget { get; set; }

    public override RecentRestoreProcessSettings Clone()
    {
        return new RecentRestoreProcessSettings
        {
            RangeStart = RangeStart,
            RangeEnd = RangeEnd,
            SaveRange = SaveRange,
            RecentFolders = new List<string>(RecentFolders),
            HashType = HashType,
            IsMountTarget = IsMountTarget,
            ShutdownOnSuccess = ShutdownOnSuccess
        };
    }
}
