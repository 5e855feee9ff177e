/*
 * Stores one physical device: its size, type, bus and name, flags barring its use as a source or
 * target, counts of clone, backup, restore and erase runs, read and write speed values each paired
 * with a count, and a link to its last process.
 */
using SelmeZa.Domain.Enums;

namespace SelmeZa.Domain.Entities.DB;

public class DeviceEntity : DBEntity
{
    public long SizeInBytes { get; set; }
    public DeviceType DeviceType { get; set; }
    public StorageBusType BusType { get; set; }

    public string NameId { get; set; } = "";
    public string? LastSystemId { get; set; } = null;

    public bool RestrictedAsSource { get; set; } = false;
    public bool RestrictedAsTarget { get; set; } = false;

    public int CloneCount { get; set; } = 0;
    public int BackupCount { get; set; } = 0;
    public int RestoreCount { get; set; } = 0;
    public int EraseCount { get; set; } = 0;

    public long ReadSpeed { get; set; } = 0;
    public int ReadSpeedCount { get; set; } = 0;

    public long WriteSpeed { get; set; } = 0;
    public int WriteSpeedCount { get; set; } = 0;

    /// <summary>
    /// Navigation to a process record; it stays null until one is assigned.
    /// </summary>
    public ProcessEntity? LastTask { get; set; } = null;
}
