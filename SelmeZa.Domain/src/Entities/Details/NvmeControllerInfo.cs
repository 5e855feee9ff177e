/*
 * Immutable record of controller-wide identity, capacity, temperature-threshold and capability
 * values; every member except the broadcast-format flag and the two host memory buffer sizes is
 * required, so any object initializer that omits one fails to compile.
 */
using System.Diagnostics.CodeAnalysis;

namespace SelmeZa.Domain.Entities.Details;

/// <summary>Aggregated NVMe controller-level capabilities. Populated only when the extended section is requested.</summary>
public sealed record NvmeControllerInfo {
	public required string Model { get; init; }
	public required string Serial { get; init; }
	public required string FirmwareRevision { get; init; }
	public required NvmeVersion Version { get; init; }
	public required ushort VendorId { get; init; }
	public required ushort SubsystemVendorId { get; init; }
	public required uint NamespaceCount { get; init; }
	public required ulong TotalCapacityInBytes { get; init; }
	public required ulong UnallocatedCapacityInBytes { get; init; }
	public required int WarningTemperatureThreshold { get; init; }
	public required int CriticalTemperatureThreshold { get; init; }
	public required SanitizeCapabilities SanitizeCapabilities { get; init; }
	/// <summary>
	/// Not required, so it reads false when an initializer leaves it out.
	/// </summary>
	public bool AcceptsBroadcastFormat { get; init; }
	public required bool SupportsDeviceSelfTest { get; init; }
	public required bool SupportsVolatileWriteCache { get; init; }
	public required bool SupportsHostMemoryBuffer { get; init; }
	/// <summary>
	/// Optional like the minimum size below; both read 0 when left unset.
	/// </summary>
	public ulong HostMemoryBufferPreferredSizeInBytes { get; init; }
	public ulong HostMemoryBufferMinimumSizeInBytes { get; init; }
}
