/*
 * Carries one health finding: a reason code, its severity verdict and string arguments.
 */
namespace SelmeZa.Domain.Entities.Health;

public sealed record HealthReason(HealthReasonCode Code, DriveHealthVerdict Severity, IReadOnlyList<string> Args);
