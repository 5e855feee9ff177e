/*
 * Outcome of an unmount; Success is 0, so a default reads as Success.
 */
namespace SelmeZa.Domain.Enums;

public enum UnmountResult
{
    Success,
    Cancelled,
    Failed,
    DeviceNotFound,
}
