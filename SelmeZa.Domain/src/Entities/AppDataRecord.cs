/*
 * Holds app settings; telemetry and system-path options start off, version one.
 */
namespace SelmeZa.Domain.Entities;

public record AppDataRecord
{
    public bool IsTelemetryEnabled { get; set; } = false;
    public bool AddToSystemPath { get; set; } = false;
    public int Version { get; set; } = 1;
}
