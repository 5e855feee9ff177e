/*
 * Holds three option flags: hash, changed disk range and mount.
 */
namespace SelmeZa.BL.Settings.Telemetry;

public record ProcessOptionsTelemetryModel
{
    public bool IsHashSelected { get; set; }
    public bool IsDiskRangedChanged { get; set; }
    public bool IsMountEnabled { get; set; }
}
