using System.Diagnostics.CodeAnalysis;

namespace SelmeZa.Domain.Entities.Details;

/// <summary>Per-drive feature settings (Get Features). Populated only when the extended section is requested.</summary>
public sealed record NvmeFeatureInfo {
	/// <summary>
	/// Null means the setting was not read. False means it was read and is disabled.
	/// </summary>
	public bool? IsVolatileWriteCacheEnabled { get; init; }
	public bool? IsHostMemoryBufferEnabled { get; init; }
	/// <summary>
	/// Stays null when the size is unknown.
	/// </summary>
	public ulong? HostMemoryBufferSizeInBytes { get; init; }
}
