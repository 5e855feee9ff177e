namespace SelmeZa.Common.Models.Telemetry;

/// <summary>
/// Telemetry model for process start events.
/// Contains the source/target drive types and the option flags.
/// </summary>
public record ProcessStartedTelemetryModel
{
    /// <summary>
    /// Setters are public and nothing here validates the values, so the drive type strings may be
    /// left null.
    /// </summary>
    public string SourceType { get; set; }

    public string TargetType { get; set; }

    public bool IsOptionRangeChanged { get; set; }

    public bool IsOptionHashChanged { get; set; }

    public bool IsOptionMountEnabled { get; set; }
}
