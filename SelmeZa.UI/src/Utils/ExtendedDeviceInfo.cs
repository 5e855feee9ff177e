using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB;

namespace SelmeZa.UI.Utils;

/// <summary>
/// A drive with the number of tasks of each kind it took part in, its last task and its average
/// speeds (null until measured).
/// </summary>
public class ExtendedDeviceInfo
{
    public DeviceInfo MainInfo { get; init; }
    public int CloneCount { get; init; }
    public int BackupCount { get; init; }
    public int RestoreCount { get; init; }
    public int EraseCount { get; init; }
    public ProcessEntity? LastTask { get; init; }
    public long? AverageReadSpeed { get; init; }
    public long? AverageWriteSpeed { get; init; }
}
