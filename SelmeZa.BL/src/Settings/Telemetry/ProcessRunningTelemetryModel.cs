/*
 * Holds telemetry for a running process: bytes copied, plus speed, time and error text.
 */
namespace SelmeZa.BL.Settings.Telemetry;


public record class ProcessRunningTelemetryModel
{
    #region Properties

    public long BytesCopied { get; set; }
    public string AverageSpeed { get; set; }
    public string Time { get; set; }
    public string Error { get; set; }

    #endregion
}
