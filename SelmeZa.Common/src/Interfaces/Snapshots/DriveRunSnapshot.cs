/*
 * Ties a drive snapshot source to a process and a run; the outcome is null unless given.
 */
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB.Snapshots;

namespace SelmeZa.Common.Interfaces.Snapshots;

public sealed record DriveRunSnapshot(
    DriveSnapshotSource Source,
    Guid ProcessId,
    ProcessType ProcessType,
    Guid RunId,
    ProcessStatus? Outcome = default);
