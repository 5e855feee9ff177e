using System.Diagnostics.CodeAnalysis;

namespace SelmeZa.Domain.Entities.Details;

/// <summary>PCIe / SATA / USB link topology and negotiated speed. Populated only when the extended section is requested.</summary>
public sealed record LinkInfo {
	/// <summary>Sentinel value for when no link information is available.</summary>
	public static readonly LinkInfo Unknown = new() {
		Kind = LinkKind.Unknown,
	};

	/// <summary>
	/// Unknown sets only this member, so every numeric field stays zero.
	/// </summary>
	public required LinkKind Kind { get; init; }

	// Populated for PCIe and SATA.
	public int CurrentGeneration { get; init; }
	public int CurrentWidth { get; init; }
	public int MaxGeneration { get; init; }
	public int MaxWidth { get; init; }

	// Populated for USB.
	public string? UsbSpeedDescription { get; init; }

	/// <summary>True when the drive supports a faster link than what's currently negotiated.</summary>
	public bool IsBelowDriveCapability {
		get {
			switch (this.Kind) {
				case LinkKind.Pcie:
				case LinkKind.Sata:
					// Zero generation means unknown, so the check is skipped and the result is
					// false. Width counts only when both widths are positive: current 3 below max
					// 4 is true, while width 2 with max width 0 is ignored.
					if (this.CurrentGeneration > 0 && this.MaxGeneration > 0) {
						// Below max gen or fewer lanes than the drive can do.
						return (this.CurrentGeneration < this.MaxGeneration) ||
							(this.CurrentWidth > 0 && this.MaxWidth > 0 && this.CurrentWidth < this.MaxWidth);
					}
					// USB and Unknown fall through to false, because UsbSpeedDescription is text
					// and cannot be compared.
					break;
			}
			return false;
		}
	}
}
