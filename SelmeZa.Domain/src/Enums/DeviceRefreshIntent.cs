namespace SelmeZa.Domain.Enums;

/// <summary>
/// Read is 0, so an unset intent allows disruptive probes and snapshot writes.
/// </summary>
public enum DeviceRefreshIntent
{
    /// <summary>
    /// User-initiated refresh: disruptive probes run, snapshots are written.
    /// </summary>
    Read,

    /// <summary>
    /// Pre-operation refresh (Clone/Backup/Restore/Erase): disruptive probes
    /// are suppressed, snapshots are NOT written.
    /// </summary>
    Write,
}
