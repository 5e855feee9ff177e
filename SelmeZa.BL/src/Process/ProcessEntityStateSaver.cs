/*
 * Persists the outcome of a finished or stopped process. SaveState copies the result, the
 * serialized read and write speed graphs, the processed bytes and the bad-block maps onto the
 * process entity. It then refreshes the source and target device records and sends each device and
 * finally the process to the repository. A device's read or write speed is kept as a running
 * average over the runs that ended in success or stop, with a per-device counter recording how
 * many runs fed into it.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB;
using SelmeZa.Domain.Entities.Imaging;
using System;
using System.Linq;

namespace SelmeZa.BL.Process;

public class ProcessEntityStateSaver(
    IProcessesRepository processesRepository,
    ISpeedStatisticsSerializer speedStatisticsSerializer,
    ILogger<ProcessEntityStateSaver> logger,
    Common.Interfaces.Devices.IBadBlockService badBlockService
)
{
    private readonly IProcessesRepository __ProcessesRepository = processesRepository;
    private readonly ISpeedStatisticsSerializer __SpeedStatisticsSerializer = speedStatisticsSerializer;
    private readonly ILogger<ProcessEntityStateSaver> __Logger = logger;
    private readonly Common.Interfaces.Devices.IBadBlockService __BadBlockService = badBlockService;

    public void SaveState(
        ProcessEntity? currentProcessEntity,
        ProcessResult result,
        IProcessStatistics? statistics,
        IWithSize? source,
        IWithSize? target
    )
    {
        // Without an entity or both speed graphs there is nothing to store, so the call logs and
        // returns without touching the repository.
        if (currentProcessEntity is null)
        {
            __Logger.LogInformation("CurrentProcessEntity is null. Unable to update process.");
            return;
        }

        if (statistics?.ReadSpeedStatistics is null || statistics.WriteSpeedStatistics is null)
        {
            __Logger.LogInformation("Speed statistics are null. Unable to update process.");
            return;
        }

        // Any failure while updating or saving is logged and swallowed, so a caller finishing a
        // process never sees an exception from here.
        try
        {
            UpdateProcessEntity(currentProcessEntity, result, statistics);

            // A device side is updated only when the entity already has that device and the caller
            // passed its size information; otherwise that device record stays as it was.
            if (currentProcessEntity.Source is not null && source is not null)
            {
                UpdateSourceData(currentProcessEntity, source, statistics, result);
            }

            if (currentProcessEntity.Target is not null && target is not null)
            {
                UpdateTargetData(currentProcessEntity, target, statistics, result);
            }

            // Device records are saved inside UpdateSourceData and UpdateTargetData before this
            // call, so the process row is written last.
            __ProcessesRepository.Update(currentProcessEntity);
            __Logger.LogDebug($"Process entity updated. Id => {currentProcessEntity.Id}");
        }
        catch (Exception ex)
        {
            __Logger.LogError(ex, "Can't save process state.");
        }
    }

    private void UpdateProcessEntity(ProcessEntity entity, ProcessResult result, IProcessStatistics statistics)
    {
        if (result is ImagingResult imagingResult)
        {
            // A successful imaging run stores the computed hash; any other status stores the hash
            // state in the same field instead.
            entity.Hash = result.Status switch
            {
                ProcessStatus.Success => imagingResult.HashResult.Hash,
                _ => imagingResult.HashResult.HashState,
            };
        }

        entity.SpeedGraphEntity.SerializedReadSpeedGraph = __SpeedStatisticsSerializer.Serialize(statistics.ReadSpeedStatistics);
        entity.SpeedGraphEntity.SerializedWriteSpeedGraph = __SpeedStatisticsSerializer.Serialize(statistics.WriteSpeedStatistics);
        entity.Progress = statistics.ProcessedBytes;
        entity.Result = (int)result.Status;
        entity.DateEnd = result.DateEnd;
        entity.TimeElapsed = result.TimeElapsed;
        entity.ProcessingTime = result.ProcessingTime;
        entity.ErrorMessage = result.ErrorMessage;
        entity.InfoMessage = result.InfoMessage;

        if (entity.Source?.NameId != null)
        {
            // Bad-block maps are refreshed from the bad-block service, looked up by the device id
            // parsed from NameId, and only for devices that have a NameId.
            entity.BadBlocks =
                __BadBlockService
                    .GetBadSectors(Common.Entities.DeviceId.FromRepresentation(entity.Source.NameId))
                    .ToDictionary();
        }

        if (entity.Target?.NameId != null)
        {
            entity.TargetBadBlocks =
                __BadBlockService
                    .GetBadSectors(Common.Entities.DeviceId.FromRepresentation(entity.Target.NameId))
                    .ToDictionary();
        }
    }

    private void UpdateSourceData(
        ProcessEntity entity,
        IWithSize source,
        IProcessStatistics statistics,
        ProcessResult result
    )
    {
        // A compressed source is recorded by its compressed size rather than its raw size.
        entity.Source!.SizeInBytes = source.IsCompressed ? source.CompressedSize : source.SizeInBytes;

        // If no average is available, the entity keeps whatever ReadSpeed it already had, and that
        // value then drives the device average below.
        if (statistics.ReadSpeedStatistics.TryGetAverageSpeed(out var averageReadSpeed))
        {
            entity.ReadSpeed = averageReadSpeed;
        }

        entity.Source.LastTask = entity;

        // Only positive speeds from runs that succeeded or were stopped feed the device average;
        // failed runs leave it unchanged.
        if (entity.ReadSpeed > 0 && result.Status is ProcessStatus.Success or ProcessStatus.Stopped)
        {
            entity.Source.ReadSpeed = RecalculateSpeedForDevice(
                entity.ReadSpeed,
                entity.Source.ReadSpeed,
                entity.Source.ReadSpeedCount
            );

            entity.Source.ReadSpeedCount++;
        }

        UpdateDataSource(entity.Source);
    }

    private void UpdateTargetData(
        ProcessEntity entity,
        IWithSize target,
        IProcessStatistics statistics,
        ProcessResult result
    )
    {
        // A compressed target is recorded by its compressed size rather than its raw size.
        entity.Target!.SizeInBytes = target.IsCompressed ? target.CompressedSize : target.SizeInBytes;

        if (statistics.WriteSpeedStatistics.TryGetAverageSpeed(out var averageWriteSpeed))
        {
            entity.WriteSpeed = averageWriteSpeed;
        }

        entity.Target.LastTask = entity;

        // Same rule as for reads: only positive speeds from successful or stopped runs update the
        // device's write average.
        if (entity.WriteSpeed > 0 && result.Status is ProcessStatus.Success or ProcessStatus.Stopped)
        {
            entity.Target.WriteSpeed = RecalculateSpeedForDevice(
                entity.WriteSpeed,
                entity.Target.WriteSpeed,
                entity.Target.WriteSpeedCount
            );
            entity.Target.WriteSpeedCount++;
        }

        UpdateDataSource(entity.Target);
    }

    private void UpdateDataSource(DeviceEntity dataSourceEntity)
    {
        __ProcessesRepository.UpdateDataSource(dataSourceEntity);
    }

    /// <summary>
    /// Folds one new sample into an average over count earlier samples, for example existing 100,
    /// count 3 and current 200 give (100*3+200)/4 = 125. When count is 0 the new sample is taken as
    /// is.
    /// </summary>
    private long RecalculateSpeedForDevice(long currentSpeed, long existingSpeed, long count)
    {
        return
            count == 0
                ? currentSpeed
                : (long)(((double)existingSpeed * count + currentSpeed) / (count + 1));
    }
}
