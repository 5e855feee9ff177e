using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Models.Telemetry;

/// <summary>
/// Progress figures of a job sent with its Paused, Stopped, Resume, Completed and Failed events.
/// </summary>
public record FeatureProgressTelemetryModel
{
    public ProcessMetrics Metrics { get; set; }

    public long BytesProcessed { get; set; }

    public long AverageSpeed { get; set; }

    public long TimeElapsed { get; set; }

    public long TotalBytesProcessed { get; set; }

    public int ErrorCount { get; set; }

    public int TargetErrorCount { get; set; }

    public int CurrentPass { get; set; }

    public string PassType { get; set; }

    public bool IsVerificationFailed { get; set; }

    public IReadOnlyDictionary<string, string?> Context { get; set; }
}
