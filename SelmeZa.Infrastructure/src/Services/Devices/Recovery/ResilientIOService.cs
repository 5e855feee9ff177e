/*
 * Keeps error counters for each device and uses them to choose between retrying and stopping, and
 * between the default and the small I/O buffer. A caller reports each failed read through
 * ShouldRetryAfterError, which creates the device's state on first use; ShouldUseSmallBuffer reads
 * that state back. RecordSuccessfulOperation clears the default-buffer counters.
 * RecordSmallBufferSuccessfulOperation lowers them one step at a time. RecordLostBlock hands a
 * block that never recovered to the bad block service, with the current small-buffer error count
 * as its retry count.
 */
using System.Collections.Concurrent;

using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.BadBlock;

using Microsoft.Extensions.Logging;

namespace SelmeZa.Infrastructure.Services.Devices.Recovery;

public class ResilientIOService : IDeviceErrorRecoveryService
{
    /// <summary>
    /// One state per device, shared by all calls. Only ShouldRetryAfterError and RecordLostBlock
    /// add entries, so the success methods do nothing for a device that has never failed.
    /// </summary>
    private readonly ConcurrentDictionary<DeviceId, ErrorRecoveryState> __DeviceErrorStates = new();

    private readonly ILogger<ResilientIOService> __Logger;
    private readonly IBadBlockService __BadBlockService;

    public ResilientIOService(
        ILogger<ResilientIOService> logger,
        IBadBlockService badBlockService)
    {
        __Logger = logger;
        __BadBlockService = badBlockService;
    }

    /// <summary>
    /// Unknown devices always use the default buffer. With the default threshold of 2, two
    /// default-buffer errors at different offsets and no success in between switch a device to the
    /// small buffer.
    /// </summary>
    public bool ShouldUseSmallBuffer(DeviceId deviceId, int threshold = 2)
    {
        if (!__DeviceErrorStates.TryGetValue(deviceId, out var state))
            return false;

        return state.ConsecutiveBlockErrors >= threshold;
    }

    public bool ShouldRetryAfterError(
        DeviceId deviceId,
        long sectorOffset,
        Common.Models.BadBlock.BlockType blockType,
        IOErrorException exception)
    {
        var state = __DeviceErrorStates.GetOrAdd(deviceId, _ => new ErrorRecoveryState());

        // Small blocks are matched by sector and default blocks by the exception's byte offset.
        // Both start at -1, so a device's first error counts as new unless its offset is -1.
        var isSameErrorAsLastTime = blockType is Common.Models.BadBlock.BlockType.Small
            ? state.LastErrorSector == sectorOffset
            : state.LastErrorOffset == exception.ByteOffset;

        // ConsecutiveErrors counts every default-buffer failure, retries included, while
        // ConsecutiveBlockErrors counts only new locations. For example, a failure at byte 4096
        // and a failed retry at 4096 give 2 and 1.
        if (blockType is Common.Models.BadBlock.BlockType.Default)
        {
            state.ConsecutiveErrors += 1;

            if (!isSameErrorAsLastTime)
            {
                state.ConsecutiveBlockErrors += 1;

                __Logger.LogDebug(
                    "New default buffer error on {DeviceId}, consecutive block count: {Count}",
                    deviceId,
                    state.ConsecutiveBlockErrors);
            }
            else
            {
                __Logger.LogDebug(
                    "Retry error on same block for device {DeviceId}, not incrementing consecutive block count",
                    deviceId);
            }
        }
        else if (!isSameErrorAsLastTime)
        {
            // Every non-default block type lands here, and only errors at a new location are
            // counted.
            state.SmallBufferConsecutiveErrors += 1;
        }

        // Both positions are stored whatever the block type, so the next comparison has its value
        // either way.
        state.LastErrorOffset = exception.ByteOffset;
        state.LastErrorSector = sectorOffset;
        state.TotalErrors += 1;

        __Logger.LogWarning(
            "Error: {DeviceId} at sector {Sector}, buffer: {BlockType}, Win32 error: {ErrorType}",
            deviceId,
            sectorOffset,
            blockType,
            exception.ErrorType);

        // The retry answer depends only on the error type; the counters affect only buffer choice
        // and lost-block records.
        var isFatalErrorType = IsFatalErrorType(exception.ErrorType);

        if (!isFatalErrorType)
            return true;

        __Logger.LogError(
            "Fatal error type {ErrorType} detected on device {DeviceId}",
            exception.ErrorType, deviceId);

        return false;
    }

    public void RecordLostBlock(DeviceId deviceId, long sectorOffset, IOErrorException exception)
    {
        var state = __DeviceErrorStates.GetOrAdd(deviceId, _ => new ErrorRecoveryState());

        __Logger.LogWarning(
            "Lost block on device {DeviceId} at sector {Sector}: {ErrorType}",
            deviceId, sectorOffset, exception.ErrorType);

        // RetryCount is the small-buffer count at the time of this call. A small-buffer success
        // recorded first would have set it to 0.
        var badBlockInfo = new BadBlockInfo
        {
            ErrorType = exception.ErrorType,
            DiscoveredAt = DateTime.UtcNow,
            RetryCount = state.SmallBufferConsecutiveErrors,
        };

        __BadBlockService.RecordBadBlock(deviceId, sectorOffset, badBlockInfo);
    }

    public void RecordSuccessfulOperation(DeviceId deviceId)
    {
        if (!__DeviceErrorStates.TryGetValue(deviceId, out var state))
            return;

        // Only decides whether to log; the resets below run either way.
        var hadErrors = state.ConsecutiveErrors != 0 || state.ConsecutiveBlockErrors != 0;

        state.ConsecutiveErrors = 0;
        state.ConsecutiveBlockErrors = 0;
        // SmallBufferConsecutiveErrors, TotalErrors and the last error positions survive, so a
        // later error at the same offset still counts as a repeat.
        state.SuccessfulOperationsSinceLastError = 0;

        if (hadErrors)
            __Logger.LogDebug(
                "Reset error counters for device {DeviceId} after successful operation",
                deviceId);
    }

    public void RecordSmallBufferSuccessfulOperation(DeviceId deviceId)
    {
        if (!__DeviceErrorStates.TryGetValue(deviceId, out var state))
            return;

        state.SmallBufferConsecutiveErrors = 0;

        // Decrements instead of resetting, so the small buffer stays in use for a while. With a
        // count of 3 and threshold 2, one small success leaves 2 (still small) and a second leaves
        // 1 (default again).
        if (state.ConsecutiveBlockErrors > 0)
        {
            state.ConsecutiveBlockErrors -= 1;

            __Logger.LogDebug(
                "Decreased consecutive block errors for device {DeviceId} after successful small buffer operation. New count: {Count}",
                deviceId, state.ConsecutiveBlockErrors);
        }

        state.SuccessfulSmallBufferOperations = 0;
    }

    private static bool IsFatalErrorType(IOErrorType errorType) =>
        IOErrorException.IsFatalErrorType(errorType);
}

/// <summary>
/// Mutable counters for one device, changed in place by ResilientIOService. The two position fields
/// use -1 for no error seen yet.
/// </summary>
internal class ErrorRecoveryState
{
    public long LastErrorOffset { get; set; } = -1;
    public long LastErrorSector { get; set; } = -1;
    public int SmallBufferConsecutiveErrors { get; set; }
    public int ConsecutiveErrors { get; set; }
    public int ConsecutiveBlockErrors { get; set; }
    public int TotalErrors { get; set; }
    public int SuccessfulOperationsSinceLastError { get; set; }
    public int SuccessfulSmallBufferOperations { get; set; }
}
