using System.Collections.Concurrent;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities.BadBlock;

namespace SelmeZa.Infrastructure.Services.Devices;

/// <summary>
/// Keeps the bad sectors found in this session per device, in memory; a resumed process puts
/// its saved map back with RestoreBadSectors.
/// </summary>
public class BadBlockService : IBadBlockService
{
    private readonly ConcurrentDictionary<DeviceId, ConcurrentDictionary<long, BadBlockInfo>> __BadSectors = new();

    public void RecordBadBlock(DeviceId deviceId, long sectorOffset, BadBlockInfo info)
    {
        __BadSectors.GetOrAdd(deviceId, _ => new ConcurrentDictionary<long, BadBlockInfo>())[sectorOffset] = info;
    }

    public bool IsBadSector(DeviceId deviceId, long sectorOffset)
    {
        return __BadSectors.TryGetValue(deviceId, out var sectors) && sectors.ContainsKey(sectorOffset);
    }

    /// <summary>
    /// A copy, so later records do not change a map a caller already holds.
    /// </summary>
    public IReadOnlyDictionary<long, BadBlockInfo> GetBadSectors(DeviceId deviceId)
    {
        return __BadSectors.TryGetValue(deviceId, out var sectors)
            ? new Dictionary<long, BadBlockInfo>(sectors)
            : new Dictionary<long, BadBlockInfo>();
    }

    /// <summary>
    /// A null map is a process that never scanned, so there is nothing to put back.
    /// </summary>
    public void RestoreBadSectors(DeviceId deviceId, IReadOnlyDictionary<long, BadBlockInfo> badSectors)
    {
        if (badSectors is null)
            return;

        var sectors = __BadSectors.GetOrAdd(deviceId, _ => new ConcurrentDictionary<long, BadBlockInfo>());
        foreach (var (sectorOffset, info) in badSectors)
            sectors[sectorOffset] = info;
    }
}
