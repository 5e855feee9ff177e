using System.Collections.Generic;

using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.DB.Snapshots;

namespace SelmeZa.BL.DriveReports;
/// <summary>One count per task kind the report prints.</summary>
/// <param name="CloneCount">Number of clone tasks.</param>
/// <param name="BackupCount">Number of backup tasks.</param>
/// <param name="RestoreCount">Number of restore tasks.</param>
/// <param name="EraseCount">Number of erase tasks.</param>
public sealed record DriveTaskCounts(
    long CloneCount,
    long BackupCount,
    long RestoreCount,
    long EraseCount);

/// <summary>
/// Everything needed to produce a drive report.
/// </summary>
public sealed record DriveReportInput {
    /// <summary>
    /// Creates a report input with an empty history list when the caller does not supply one.
    /// </summary>
    public DriveReportInput() {
        // Starts every input with an empty list, so History is never null when an initializer
        // leaves it out; readers can enumerate it without a null check.
        History = [];
    }

    /// <summary>The drive the report is about; required, since every report names its device.</summary>
    public required DeviceInfo Device { get; init; }

    /// <summary>Live details of the drive, when they were read.</summary>
    public DeviceDetails? Details { get; init; }

    /// <summary>A stored snapshot being viewed instead of live data.</summary>
    public DriveSnapshotEntity? ViewedSnapshot { get; init; }

    /// <summary>Stored snapshots for this drive; empty when none were supplied.</summary>
    public IReadOnlyList<DriveSnapshotEntity> History { get; init; }

    /// <summary>Current task tallies for the drive.</summary>
    public DriveTaskCounts? TaskCounts { get; init; }

    /// <summary>How the drive's partitions could be read.</summary>
    public DrivePartitionsState PartitionsState { get; init; }

    /// <summary>True when the drive is being erased.</summary>
    public bool IsDriveBeingErased { get; init; }

    /// <summary>Optional note carried with the report.</summary>
    public string? Note { get; init; }
}
