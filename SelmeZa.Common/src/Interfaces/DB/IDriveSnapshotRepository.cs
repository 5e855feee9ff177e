/*
 * Storage contract for drive snapshots, addressed either by snapshot Guid or by a drive key
 * string, with per-drive listing, an existence check and per-drive bulk deletion.
 */
using System;
using System.Collections.Generic;
using SelmeZa.Domain.Entities.DB.Snapshots;

namespace SelmeZa.Common.Interfaces.DB;

public interface IDriveSnapshotRepository
{
    void Add(DriveSnapshotEntity snapshot);

    void Update(DriveSnapshotEntity snapshot);

    DriveSnapshotEntity Get(Guid id);

    IReadOnlyList<DriveSnapshotEntity> GetByDrive(string driveKey);

    bool HasAny(string driveKey);

    void Rename(Guid id, string name);

    void Delete(Guid id);

    void DeleteByDrive(string driveKey);
}
