/*
 * Persists one reading of a drive's state: when it was taken and by which app version, how it was
 * triggered, optional links to a process run, either the drive's identity or the read failure, and
 * raw plus parsed ATA SMART, NVMe, USB, Seagate FARM and health data.
 */
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.Snapshots;

namespace SelmeZa.Domain.Entities.DB.Snapshots;

public sealed class DriveSnapshotEntity : DBEntity
{
    /// <summary>
    /// Written into SchemaVersion of each newly created snapshot; rows loaded back keep whatever
    /// value was stored with them.
    /// </summary>
    public const int CURRENT_SCHEMA_VERSION = 1;

    public int SchemaVersion { get; set; } = CURRENT_SCHEMA_VERSION;
    public string? AppVersion { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public DriveSnapshotSource Source { get; set; }
    public string? Name { get; set; }

    // results-screen path only (NULL for manual snapshots):
    public ClientType Client { get; set; }
    public string? DriveKey { get; set; }
    public Guid? ProcessId { get; set; }
    public ProcessType? ProcessType { get; set; }
    public Guid? RunId { get; set; }
    public ProcessStatus? RunOutcome { get; set; }
    public ProcessType? DuringProcessType { get; set; }

    // classified outcome:
    public DriveSnapshotIdentity? Identity { get; set; }
    public DateTime ReadAtUtc { get; set; }
    public DriveReadFailure? Failure { get; set; }
    /// <summary>
    /// Starts as an empty list rather than null, so callers can enumerate it without a null check.
    /// </summary>
    public List<AtaAttributeRecord> AtaAttributes { get; set; } = [];

    // contributing data (raw preserved, normalized mirrored):
    public byte[]? NvmeSmartLog { get; set; }
    public NvmeHealthRecord? NvmeHealth { get; set; }
    public byte[]? AtaSmartData { get; set; }
    public byte[]? AtaSmartThresholds { get; set; }
    public long? AtaPowerOnHours { get; set; }
    public long? AtaHostWrittenBytes { get; set; }
    public long? AtaHostReadBytes { get; set; }
    public int? AtaErrorLogCount { get; set; }
    public UsbStateRecord? Usb { get; set; }
    public FarmStateRecord? SeagateFarm { get; set; }
    public HealthRecord? Health { get; set; }
}
