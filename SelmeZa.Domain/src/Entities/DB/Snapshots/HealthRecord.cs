/*
 * Storable form of a health assessment: a verdict plus reason records, each with a code, a
 * severity and string arguments, converted to and from HealthAssessment.
 */
using SelmeZa.Domain.Entities.Health;

namespace SelmeZa.Domain.Entities.DB.Snapshots;

public sealed class HealthRecord
{
    public DriveHealthVerdict Verdict { get; set; }
    public List<HealthReasonRecord> Reasons { get; set; } = new();

    public static HealthRecord From(HealthAssessment assessment) => new()
    {
        Verdict = assessment.Verdict,
        Reasons = assessment.Reasons.Select(it => new HealthReasonRecord
        {
            Code = it.Code,
            Severity = it.Severity,
            Args = it.Args.ToList()
        }).ToList()
    };

    /// <summary>
    /// Null Reasons or Args lists become empty lists, so a partly filled record still converts.
    /// </summary>
    public HealthAssessment ToAssessment() => new(
        Verdict,
        (Reasons ?? new List<HealthReasonRecord>()).Select(it => new HealthReason(it.Code, it.Severity, it.Args ?? new List<string>())).ToList());
}

public sealed class HealthReasonRecord
{
    public HealthReasonCode Code { get; set; }
    public DriveHealthVerdict Severity { get; set; }
    public List<string> Args { get; set; } = new();
}
