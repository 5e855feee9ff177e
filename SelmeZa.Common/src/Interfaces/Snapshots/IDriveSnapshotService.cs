/*
 * Drive snapshot service: takes snapshots for a run of drives, reads current state, takes manual
 * or initial snapshots, saves them, and lists, renames or deletes them singly or per drive
 * history. Details default to null on the reading methods.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelmeZa.Common.Entities;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB.Snapshots;
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Common.Interfaces.Snapshots;

public interface IDriveSnapshotService
{
    Task TakeRunSnapshots(IReadOnlyList<DeviceId> drives, DriveRunSnapshot run);

    Task<DriveSnapshotEntity> ReadCurrent(DeviceInfo device, DeviceDetails details = null);

    void Save(DriveSnapshotEntity snapshot);

    Task<DriveSnapshotEntity> TakeManual(DeviceInfo device, DeviceDetails details = null);

    Task<DriveSnapshotEntity> EnsureInitial(DeviceInfo device, DeviceDetails details = null);

    IReadOnlyList<DriveSnapshotEntity> GetHistory(DeviceInfo device);

    void Rename(Guid snapshotId, string name);

    void Delete(Guid snapshotId);

    void DeleteHistory(DeviceInfo device);
}
