namespace SelmeZa.Domain.Entities.Details;

/// <summary>
/// One entry from the drive's self-test log; unset numeric fields default to zero rather than null.
/// </summary>
public sealed record AtaSelfTestResult
{
    public required AtaSelfTestType Type { get; init; }
    public required AtaSelfTestOutcome Outcome { get; init; }
    public int PowerOnHours { get; init; } = 0;
    /// <summary>
    /// LBA of the failure, or null when none was reported.
    /// </summary>
    public long? FailingLba { get; init; } = null;
    public int StatusCode { get; init; } = 0;
    public int RemainingPercent { get; init; } = 0;

    /// <summary>
    /// Shared instance that LastSelfTest returns when the log exists but is empty.
    /// </summary>
    public static readonly AtaSelfTestResult NeverRun = new()
    {
        Type    = AtaSelfTestType.Other,
        Outcome = AtaSelfTestOutcome.NeverRun,
    };
}
