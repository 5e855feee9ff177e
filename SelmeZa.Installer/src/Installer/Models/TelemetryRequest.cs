/*
 * Pairs a telemetry event with an optional string of extra data.
 */
using SelmeZa.Common.Models;

namespace SelmeZa.Installer.Models;

public record TelemetryRequest
{
    public TelemetryEvent? Event { get; set; }
    public string? Data {
        get; set;
    }
}
