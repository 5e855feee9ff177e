/*
 * Per-device record of bad sectors keyed by sector offset: record and query single sectors, read
 * the whole map, or restore a saved map.
 */
using System.Collections.Generic;
using SelmeZa.Common.Entities;
using SelmeZa.Domain.Entities.BadBlock;

namespace SelmeZa.Common.Interfaces.Devices;

public interface IBadBlockService
{
    void RecordBadBlock(DeviceId deviceId, long sectorOffset, BadBlockInfo info);
    bool IsBadSector(DeviceId deviceId, long sectorOffset);
    IReadOnlyDictionary<long, BadBlockInfo> GetBadSectors(DeviceId deviceId);
    void RestoreBadSectors(DeviceId deviceId, IReadOnlyDictionary<long, BadBlockInfo> badSectors);
}
