/*
 * What produced a snapshot; values start at 1, so 0 matches no member.
 */
namespace SelmeZa.Domain.Entities.DB.Snapshots;

public enum DriveSnapshotSource
{
    Initial = 1,
    Manual = 2,
    Before = 3,
    After = 4,
}
