/*
 * Holds telemetry for a starting process: source and target types as text, and options.
 */
namespace SelmeZa.BL.Settings.Telemetry;


public record class ProcessStartingTelemetryModel
{
    #region Properties

    public string SourceType { get; set; }
    public string TargetType { get; set; }
    public ProcessOptionsTelemetryModel ProcessOptions { get; set; }

    #endregion
}
