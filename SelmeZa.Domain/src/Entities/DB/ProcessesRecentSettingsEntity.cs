/*
 * Groups the last-used settings of the backup, restore, clone and erase processes into one record.
 */
using SelmeZa.Domain.Entities.DB.ProcessSettings;

namespace SelmeZa.Domain.Entities.DB;

public class ProcessesRecentSettingsEntity : DBEntity
{
    public RecentBackupProcessSettings BackupProcessSettings { get; set; }
    public RecentRestoreProcessSettings RestoreProcessSettings { get; set; }
    public RecentCloneProcessSettings CloneProcessSettings { get; set; }
    public RecentEraseProcessSettings EraseProcessSettings { get; set; }

    /// <summary>
    /// Builds a new entity from each group's own Clone. Id is not copied, so the copy keeps the
    /// default Guid.
    /// </summary>
    public ProcessesRecentSettingsEntity Clone() => new()
    {
        BackupProcessSettings = this.BackupProcessSettings.Clone(),
        RestoreProcessSettings = this.RestoreProcessSettings.Clone(),
        CloneProcessSettings = this.CloneProcessSettings.Clone(),
        EraseProcessSettings = this.EraseProcessSettings.Clone(),
    };
}
