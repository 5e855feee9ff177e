namespace SelmeZa.BL.DriveDetails;

/// <summary>Projected row of the hardware-capabilities panel</summary>
/// <param name="Name">Capability name shown in the left column</param>
/// <param name="Value">Capability value shown in the right column</param>
/// <param name="IsSupported">True when the drive reported the capability</param>
/// <param name="Tooltip">Technical explanation shown on hover when present</param>
public sealed record CapabilityView(string Name, string Value, bool IsSupported, string? Tooltip = null)
{
	/// <summary>Alternative values for multi-mode capabilities</summary>
	public IReadOnlyList<string> Modes { get; init; } = Array.Empty<string>();

	/// <summary>True when the capability needs emphasis due to a problem</summary>
	public bool IsWarning { get; init; }

	/// <summary>Right-column value joined for display, one mode per visual line when multiple modes exist</summary>
	public string DisplayValue => Modes.Count > 1
		? string.Join(Environment.NewLine, Modes)
		: Value;
}
