/*
 * Immutable record for one row of a side-by-side comparison: values A and B with their delta and
 * resolution, the kind of change and its tone, optional index, name and text forms, and the NVMe
 * warning flags that were set or cleared.
 */
using System.Diagnostics.CodeAnalysis;
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Domain.Entities.Comparison;

public sealed record ComparisonRow
{
    public required ComparisonField Field { get; init; }
    public required ComparisonUnit Unit { get; init; }
    public Int128? A { get; init; }
    public Int128? B { get; init; }
    public Int128? Delta { get; init; }
    public required ComparisonChange Change { get; init; }
    public required ChangeTone Tone { get; init; }
    public Int128 Resolution { get; init; } = 1;
    public int? Index { get; init; }
    public string? Name { get; init; }
    public string? TextA { get; init; }
    public string? TextB { get; init; }
    public NvmeCriticalWarnings FlagsSet { get; init; }
    public NvmeCriticalWarnings FlagsCleared { get; init; }

    /// <summary>
    /// Counter resets and rollbacks count as changes too, alongside a plain Changed.
    /// </summary>
    public bool IsChanged => Change is ComparisonChange.Changed
        or ComparisonChange.CounterReset
        or ComparisonChange.RolledBack;
}
