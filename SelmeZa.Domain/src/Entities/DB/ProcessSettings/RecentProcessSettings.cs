/*
 * Base for remembered process settings: a disk range with a save flag, range-changed and shutdown
 * flags, and an abstract Clone.
 */
namespace SelmeZa.Domain.Entities.DB.ProcessSettings;

public abstract class RecentProcessSettings
{
    public abstract RecentProcessSettings Clone();
    public long RangeStart { get; set; }
    public long RangeEnd { get; set; }
    public bool SaveRange { get; set; }
    public bool IsDiskRangedChanged { get; set; }
    public bool ShutdownOnSuccess { get; set; }
}
