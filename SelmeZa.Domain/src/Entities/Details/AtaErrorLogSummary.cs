namespace SelmeZa.Domain.Entities.Details;

/// <summary>
/// Headline numbers from the SATA error log.
/// </summary>
public sealed record AtaErrorLogSummary(int Count, int? LastErrorPowerOnHours);
