using SelmeZa.Domain.Entities.DB;

namespace SelmeZa.Common.Models;

/// <summary>
/// A telemetry event waiting in the database to be sent; Data holds its serialized form.
/// </summary>
public class TelemetryRequest : DBEntity
{
    public TelemetryEvent? Event { get; set; }

    public string? Data { get; set; }
}
