namespace SelmeZa.BL.DriveDetails;

using SelmeZa.Domain.Entities.Health;

/// <summary>One of a drive's health reasons: the user-facing line, its explanatory tooltip, its severity.</summary>
public sealed record HealthReasonView(string Text, string Tooltip, DriveHealthVerdict Severity);
