/*
 * Result of comparing one value; Unchanged is 0 and the default.
 */
namespace SelmeZa.Domain.Entities.Comparison;

public enum ComparisonChange
{
    Unchanged,
    Changed,
    CounterReset,
    RolledBack,
    NotAvailable,
}
