namespace SelmeZa.BL.DriveDetails;

/// <summary>Projected health and usage counter with its reading and tooltip</summary>
/// <param name="Name">Counter name shown in the left column</param>
/// <param name="Value">Counter reading shown in the right column</param>
/// <param name="Tooltip">Technical explanation shown on hover</param>
public sealed record HealthCounterView(string Name, string Value, string Tooltip)
{
	/// <summary>True when the counter needs emphasis due to a problem</summary>
	public bool IsWarning { get; init; }
}
