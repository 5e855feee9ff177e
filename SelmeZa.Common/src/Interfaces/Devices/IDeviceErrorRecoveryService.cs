/*
 * Per-device I/O outcome tracking: errors feed a retry decision or a lost-block record, and
 * successes, normal or small-buffer, are reported back so ShouldUseSmallBuffer can compare against
 * its threshold.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Models.BadBlock;

namespace SelmeZa.Common.Interfaces.Devices;

public interface IDeviceErrorRecoveryService
{
    bool ShouldUseSmallBuffer(DeviceId deviceId, int threshold = 2);
    bool ShouldRetryAfterError(
        DeviceId deviceId,
        long sectorOffset,
        BlockType blockType,
        IOErrorException exception);
    void RecordLostBlock(DeviceId deviceId, long sectorOffset, IOErrorException exception);
    void RecordSuccessfulOperation(DeviceId deviceId);
    void RecordSmallBufferSuccessfulOperation(DeviceId deviceId);
}
