/*
 * Categories of I/O error; Unknown is 0, so an unset value stays uncategorized.
 */
namespace SelmeZa.Domain.Entities.BadBlock;

public enum IOErrorType
{
    Unknown,
    AccessDenied,
    DeviceNotReady,
    CrcError,
    SeekError,
    SectorNotFound,
    ReadFault,
    WriteFault,
    GeneralFailure,
    SharingViolation,
    DeviceIoError,
    DeviceNotConnected,
    Timeout,
}
