namespace SelmeZa.Domain.Entities.Details;

/// <summary>
/// Extreme temperature observations the drive saved across its lifetime.
/// Any field null when no SCT Status / no over-limit log.
/// </summary>
public sealed record AtaSctTemperatures
{
    /// <summary>
    /// Each value is null when the drive could not supply it.
    /// </summary>
    public int? PowerCycleMin { get; init; }
    public int? PowerCycleMax { get; init; }
    public int? LifetimeMin { get; init; }
    public int? LifetimeMax { get; init; }
    public int? MaxOperatingLimit { get; init; }
    /// <summary>
    /// Nullable independently of the temperatures, since it comes from a separate log.
    /// </summary>
    public long? OverLimitCount { get; init; }
}
