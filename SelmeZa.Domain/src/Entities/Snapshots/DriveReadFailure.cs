/*
 * Why reading a drive failed; None (0) means there was no failure.
 */
namespace SelmeZa.Domain.Entities.Snapshots;

public enum DriveReadFailure
{
    None,
    DriveNotFound,
    SmartNotSupported,
    ReadError,
    Timeout,
    BridgeWithoutSmart,
}
