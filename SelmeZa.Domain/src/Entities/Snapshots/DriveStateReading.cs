/*
 * Captures one timestamped read of a drive: identity and failure status plus whatever NVMe, ATA,
 * USB and FARM data was obtained. Optional parts stay null when not read, while AtaAttributes
 * defaults to an empty list.
 */
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Domain.Entities.Snapshots;

public sealed record DriveStateReading
{
    public required DateTime ReadAtUtc { get; init; }

    public required DriveIdentity Identity { get; init; }

    /// <summary>
    /// Not nullable, so its default value applies when no failure is set.
    /// </summary>
    public DriveReadFailure Failure { get; init; }

    public byte[]? NvmeSmartLog { get; init; }

    public NvmeHealthInfo? NvmeHealth { get; init; }

    public byte[]? AtaSmartData { get; init; }

    public byte[]? AtaSmartThresholds { get; init; }

    /// <summary>
    /// Defaults to empty so callers can enumerate it without a null check unless it is explicitly
    /// assigned null.
    /// </summary>
    public IReadOnlyList<SmartAttributeInfo> AtaAttributes { get; init; } = [];

    public long? AtaPowerOnHours { get; init; }

    public long? AtaHostWrittenBytes { get; init; }

    public long? AtaHostReadBytes { get; init; }

    public int? AtaErrorLogCount { get; init; }

    public AtaHealthLogs? AtaLogs { get; init; }

    public AtaDriveInfo? Ata { get; init; }

    public UsbStorageInfo? Usb { get; init; }

    public SeagateFarmCheck? SeagateFarm { get; init; }
}
