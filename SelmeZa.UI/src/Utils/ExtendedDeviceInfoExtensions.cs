/*
 * Builds ExtendedDeviceInfo for a drive, either bare or with the counts, last task and speeds from
 * its stored DeviceEntity.
 */
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB;

namespace SelmeZa.UI.Utils;

/// <summary>
/// A drive with the task counts stored for it, or with none.
/// </summary>
public static class ExtendedDeviceInfoExtensions
{
    public static ExtendedDeviceInfo EmptyExtendedStats(this DeviceInfo device) => new() { MainInfo = device };

    /// <summary>
    /// An average is given only once at least one sample was counted; with zero samples it stays
    /// null rather than 0.
    /// </summary>
    public static ExtendedDeviceInfo ExtendWithDeviceEntity(this DeviceInfo device, DeviceEntity entity) => new()
    {
        MainInfo = device,
        CloneCount = entity.CloneCount,
        BackupCount = entity.BackupCount,
        RestoreCount = entity.RestoreCount,
        EraseCount = entity.EraseCount,
        LastTask = entity.LastTask,
        AverageReadSpeed = entity.ReadSpeedCount > 0 ? entity.ReadSpeed : null,
        AverageWriteSpeed = entity.WriteSpeedCount > 0 ? entity.WriteSpeed : null
    };
}
