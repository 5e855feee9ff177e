using System.Collections.Generic;

namespace SelmeZa.Domain.Entities.Details;

/// <summary>
/// Per-device health snapshot:
///   * overall SMART health status
///   * SMART self-test results
///   * SMART error log summary
///   * SCT temperature stats
///   * SCT ERC read / write timers
///
/// Properties are null when the corresponding log was unavailable.
/// </summary>
public sealed record AtaHealthLogs
{
    /// <summary>
    /// Null means the verdict was unavailable, distinct from false, which means the drive reported
    /// failure.
    /// </summary>
    public bool? SmartStatusPassed { get; init; }
    public IReadOnlyList<AtaSelfTestResult>? SelfTests { get; init; }

    /// <summary>
    /// SelfTests[0] when any test was logged, <see cref="AtaSelfTestResult.NeverRun"/>
    /// when the list is empty, and null when <see cref="SelfTests"/> is null.
    /// </summary>
    public AtaSelfTestResult? LastSelfTest => SelfTests switch
    {
        null                              => null,
        { Count: 0 }                      => AtaSelfTestResult.NeverRun,
        var list                          => list[0],
    };

    public AtaErrorLogSummary? ErrorLog { get; init; }
    public AtaSctTemperatures? SctTemperatures { get; init; }

    /// <summary>
    /// Read-timeout limit the drive applies to error recovery.
    /// </summary>
    public int? ErcReadTimer { get; init; }

    /// <summary>Write counterpart of <see cref="ErcReadTimer"/>, same units.</summary>
    public int? ErcWriteTimer { get; init; }
}
