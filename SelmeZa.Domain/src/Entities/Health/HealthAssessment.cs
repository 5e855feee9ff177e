/*
 * Pairs a drive health verdict with the reasons behind it.
 */
using SelmeZa.Domain.Enums;

namespace SelmeZa.Domain.Entities.Health;

public sealed record HealthAssessment(DriveHealthVerdict Verdict, IReadOnlyList<HealthReason> Reasons);
