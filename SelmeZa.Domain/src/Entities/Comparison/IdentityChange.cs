namespace SelmeZa.Domain.Entities.Comparison;

/// <summary>
/// One field-level difference between the identities of the same logical
/// drive captured in two different snapshot runs.
///
/// View.md §3.2 — non-empty <see cref="DriveComparison.IdentityChanges"/>
/// triggers a top warning banner so the user can immediately tell two drives
/// were swapped between captures rather than dedupe-merged.
/// </summary>
public sealed record IdentityChange(
    IdentityField Field,
    string A,
    string B);
