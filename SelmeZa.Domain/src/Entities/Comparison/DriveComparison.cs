using SelmeZa.Domain.Entities.DB.Snapshots;
using SelmeZa.Domain.Entities.Health;

namespace SelmeZa.Domain.Entities.Comparison;

/// <summary>
/// Fully-derived diff between two snapshot runs of (probably) the same drive.
///
/// Computation is purely in-memory: both snapshots are already loaded by the
/// caller, every property below is a pure function over A + B – no DB hits
/// once the object is constructed. See View.md §5.3.
/// </summary>
public sealed record DriveComparison
{
    /// <summary>
    /// Elapsed, the verdicts, the identity changes and the row lists are stored values set at
    /// construction, not computed from A and B here. Whoever builds the record must keep them
    /// consistent with both snapshots, and IsUsbStorage must be true when either side reports USB.
    /// </summary>
    public required DriveSnapshotEntity A { get; init; }
    /// <summary>
    /// A legacy B with a null verdict against a set VerdictA counts as a verdict change. Two null
    /// verdicts count as unchanged.
    /// </summary>
    public required DriveSnapshotEntity B { get; init; }

    /// <summary>
    /// Wall-clock distance between the two captures – useful as a
    /// "this drive aged N days between A and B" caption.
    /// </summary>
    public required TimeSpan Elapsed { get; init; }

    /// <summary>
    /// Health verdict at time of capture A. Null when A pre-dates v007
    /// original migration (i.e. no rolled-up health labels in the row).
    /// </summary>
    public DriveHealthVerdict? VerdictA { get; init; }

    /// <summary>Health verdict at time of capture B; null in legacy rows.</summary>
    public DriveHealthVerdict? VerdictB { get; init; }

    /// <summary>True when the two verdicts differ, including when only one side has a verdict.</summary>
    public bool IsVerdictChanged => VerdictA != VerdictB;

    /// <summary>
    /// Field-level identity drift. Empty when A and B really are the same
    /// physical drive (the dedupe key still matched). Non-empty = drift
    /// warning banner is shown above the tabs in the Compare window.
    /// </summary>
    public required IReadOnlyList<IdentityChange> IdentityChanges { get; init; }

    /// <summary>
    /// Rows present in both A and B whose <see cref="ComparisonRow.IsChanged"/>
    /// is true – the "Changed" tab content.
    /// </summary>
    public required IReadOnlyList<ComparisonRow> ChangedRows { get; init; }

    /// <summary>
    /// Rows present in both A and B with no delta – the "Unchanged" tab content.
    /// Changed + Unchanged together equal the unified union, so a -/+
    /// "Added / removed" tab is structurally impossible without splitting
    /// at a different layer.
    /// </summary>
    public required IReadOnlyList<ComparisonRow> UnchangedRows { get; init; }

    /// <summary>
    /// True when either A or B reports a USB transport. The compare window
    /// uses this to show the "possible bridge cache" banner.
    /// </summary>
    public bool IsUsbStorage { get; init; }
}
