/*
 * Extends the generic Guid-keyed repository for ProcessEntity with paged process history, lookups
 * by source and target or by process Guid, and storage of DeviceEntity data sources.
 */
using System;
using System.Collections.Generic;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB;

namespace SelmeZa.Common.Interfaces.DB;

public interface IProcessesRepository : IDatabaseRepository<ProcessEntity>
{
    /// <summary>
    /// The offset and count pair pages through the history, and the two flags are passed through to
    /// shape ordering and speed graph content.
    /// </summary>
    IEnumerable<ProcessModel> GetLastProcesses(int offset, int count, bool isSortingByDate, bool needSpeedGraph);

    ProcessEntity FindLastProcessBySourceAndTarget(Guid? sourceId, Guid? targetId, ProcessType type);

    ProcessEntity FindProcessByGuid(Guid processGuid);

    DeviceEntity FindDataSource(NameId nameId);

    IReadOnlyList<DeviceEntity> FindDataSourcesByLastSystemId(string systemId);

    void AddDataSource(DeviceEntity deviceEntity);

    void UpdateDataSource(DeviceEntity deviceEntity);
}
