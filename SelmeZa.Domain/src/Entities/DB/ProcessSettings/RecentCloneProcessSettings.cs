/*
 * Remembered options for a clone run, adding a hash type and a mount-target flag to the shared
 * settings; Clone returns a new instance holding the same values.
 */
namespace SelmeZa.Domain.Entities.DB.ProcessSettings;

public class RecentCloneProcessSettings : RecentProcessSettings
{
    public DigestType HashType { get; set; }
    public bool IsMountTarget { get; set; }

    public override RecentCloneProcessSettings Clone()
    {
        return new RecentCloneProcessSettings
        {
            RangeStart = RangeStart,
            RangeEnd = RangeEnd,
            SaveRange = SaveRange,
            HashType = HashType,
            IsMountTarget = IsMountTarget,
            ShutdownOnSuccess = ShutdownOnSuccess,
        };
    }
}
