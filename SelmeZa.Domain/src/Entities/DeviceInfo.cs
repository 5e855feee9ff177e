/*
 * Describes one scanned storage device as an immutable record. Required members must be set in the
 * object initializer, while security lock, device type, sector size and supported erase modes fall
 * back to defaults. Two members are computed from stored values rather than held.
 */
using System.Collections.Frozen;
using SelmeZa.Domain.Enums;

namespace SelmeZa.Domain.Entities;

/// <summary>
/// Complete device information collected during device scanning.
/// </summary>
public sealed record DeviceInfo
{
    public required string DevicePath { get; init; }

    public required int DeviceNumber { get; init; }

    public required string CliShortId { get; init; }

    public required string FriendlyName { get; init; }

    public required string SystemId { get; init; }

    public required string Model { get; init; }

    public required string Serial { get; init; }

    public required bool IsBoot { get; init; }

    public required LockState LockState { get; init; }

    public SecurityLock SecurityLock { get; init; } = SecurityLock.None;

    public required long SizeInBytes { get; init; }

    public int LogicalSectorSize { get; init; }

    public required StorageBusType BusType { get; init; }

    public DeviceType DeviceType { get; init; } = DeviceType.Hdd;

    public IReadOnlySet<EraseMode> SupportedEraseModes { get; init; } = FrozenSet<EraseMode>.Empty;

    public required IEnumerable<PartitionInfo> Partitions { get; init; }

    /// <summary>
    /// True only for a USB bus device that reports zero bytes.
    /// </summary>
    public bool IsEmptyUsbAdapter => BusType == StorageBusType.Usb && SizeInBytes == 0;

    /// <summary>
    /// Falls back to FriendlyName when Model is null, empty or whitespace.
    /// </summary>
    public string GetDeviceName() => string.IsNullOrWhiteSpace(Model) ? FriendlyName : Model;
}
