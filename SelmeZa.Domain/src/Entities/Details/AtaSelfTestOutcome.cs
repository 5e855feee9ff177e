/*
 * Result of an ATA self-test; Passed is 0, so a default reads as Passed.
 */
namespace SelmeZa.Domain.Entities.Details;

public enum AtaSelfTestOutcome
{
    Passed,
    Aborted,
    Interrupted,
    Failed,
    InProgress,
    Unknown,
    NeverRun,
}
