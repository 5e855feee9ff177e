/*
 * Prepares a target disk for writing by dismounting it, and asks the user through IClient first
 * when the target is mounted or appears to hold data. Both public entry points pass through
 * WithTargetDisk. It opens only DeviceId targets read-write, runs the supplied check, turns device
 * exceptions into results and notifications, and disposes the disk. UnmountTarget locks the device
 * and checks for data under a loading indicator before asking about overwriting, while
 * UnmountResumedTarget asks only when the target is currently mounted.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Partitions;
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.UserInteraction;
using SelmeZa.Domain.Enums;
using Task = System.Threading.Tasks.Task;

namespace SelmeZa.Infrastructure.Services;

public class UnmountService : IUnmountService
{
    private readonly ILogger<UnmountService> __Logger;
    private readonly IDeviceService __DeviceService;
    private readonly ISpaceDataChecker __DataChecker;

    public UnmountService(
        ILogger<UnmountService> logger,
        IDeviceService deviceService,
        ISpaceDataChecker dataChecker)
    {
        __Logger = logger;
        __DeviceService = deviceService;
        __DataChecker = dataChecker;
    }

    /// <summary>
    /// When selectedTargetId is not blank after trimming, it is shown to the user in place of the
    /// device's short id.
    /// </summary>
    public UnmountResult UnmountTarget(
        NameId targetNameId,
        IClient client,
        ProcessType processType,
        string? selectedTargetId = null)
    {
        return WithTargetDisk(targetNameId, client, target =>
            CheckIfTargetHasDataIsMountAndDismountIt(target, client, processType, selectedTargetId));
    }

    public UnmountResult UnmountResumedTarget(
        NameId targetNameId,
        IClient client,
        ProcessType processType)
    {
        return WithTargetDisk(targetNameId, client, target =>
            DismountOnlineTargetIfConfirmed(target, client, processType));
    }

    private UnmountResult WithTargetDisk(
        NameId targetNameId,
        IClient client,
        Func<IDataSource<NameId>, UnmountResult> action)
    {
        // Any NameId that is not a DeviceId needs no unmount and succeeds immediately without
        // opening anything.
        if (targetNameId is not DeviceId deviceNameId)
        {
            return UnmountResult.Success;
        }

        IDataSource<NameId>? disk = null;
        try
        {
            disk = __DeviceService.GetDisk(deviceNameId, OpenMode.ReadWrite);
            return action(disk);
        }
        catch (DeviceLockedException)
        {
            client.Notify(new NotifyRequest.DeviceInUseByAnotherProcess(deviceNameId.Model, deviceNameId.Serial));
            return UnmountResult.Failed;
        }
        catch (DeviceNotFoundException deviceNotFoundEx)
        {
            __Logger.LogWarning(deviceNotFoundEx, $"Device not found while trying to unmount: {deviceNameId?.Model} {deviceNameId?.Serial}");
            return UnmountResult.DeviceNotFound;
        }
        catch (Exception ex)
        {
            __Logger.LogWarning($"Can't unmount device. Error => {ex}");
            client.Notify(new NotifyRequest.CannotUnMountSystemDevice());
            return UnmountResult.Failed;
        }
        finally
        {
            // Runs on every path, including success, so the opened disk is released after the
            // action.
            disk?.Dispose();
        }
    }

    /// <summary>
    /// A target that is not mountable or not mounted succeeds without asking, and any answer other
    /// than Yes ends as Cancelled.
    /// </summary>
    private static UnmountResult DismountOnlineTargetIfConfirmed(
        IDataSource<NameId> target,
        IClient client,
        ProcessType processType)
    {
        if (target is not IMountable mountable || !mountable.IsMount)
        {
            return UnmountResult.Success;
        }

        var answer = client.Request(new UserRequestModel { UserRequest = UserRequest.ResumeWithOnlineTarget, ProcessType = processType });
        if (answer != UserAnswer.Yes)
        {
            return UnmountResult.Cancelled;
        }

        //If the device is used in another app (e.g. explorer window opened)
        //then unMount is performed, but the device remains mounted -
        //after close explorer, the device becomes available as mounted again...
        //Locking here is an attempt to prevent this
        (target as IDevice)?.Lock();
        mountable.UnMount();

        return UnmountResult.Success;
    }

    /// <summary>
    /// Anything that is not an IDevice succeeds without a check. A device is locked before the data
    /// check and stays locked through the unmount.
    /// </summary>
    private UnmountResult CheckIfTargetHasDataIsMountAndDismountIt(
        IWritable target,
        IClient client,
        ProcessType processType,
        string? selectedTargetId)
    {
        if (target is not IDevice device)
        {
            return UnmountResult.Success;
        }

        using (var tokenSource = new CancellationTokenSource())
        {
            device.Lock();

            // The data check runs on the thread pool while client.Loading shows progress. A
            // cancelled token or a false return from Loading ends as Cancelled before the check
            // result is read.
            var hasDataTask = Task.Run(() => HasData(device));
            var hasData = client.Loading(new LoadingParameter<bool>(hasDataTask, "CheckForData", 1000, tokenSource));
            if (tokenSource.IsCancellationRequested || (hasData == false))
            {
                return UnmountResult.Cancelled;
            }

            // GetResult rethrows any exception from HasData, which WithTargetDisk then catches and
            // reports.
            if (hasDataTask.GetAwaiter().GetResult())
            {
                var deviceInfo = __DeviceService.GetDeviceInfo(device.NameId);
                string? selectedId = selectedTargetId?.Trim();
                // For example, partitions lettered "d", "D", "" and "C" produce ["C", "d"]: blank
                // letters are dropped, case-insensitive duplicates keep the first one, and the
                // result is sorted ignoring case.
                var confirmRequest = new UserRequestModel
                {
                    UserRequest = UserRequest.TargetDeviceContainsData,
                    ProcessType = processType,
                    RequestData = new TargetDeviceOverwriteRequestData
                    {
                        TargetId = selectedId.IsEmpty() ? deviceInfo?.CliShortId : selectedId,
                        Model = deviceInfo?.Model,
                        Serial = deviceInfo?.Serial,
                        PartitionLetters = deviceInfo?.Partitions?
                            .Where(it => !it.Letter.IsEmpty())
                            .Select(it => it.Letter)
                            .Distinct(StringComparer.OrdinalIgnoreCase)
                            .OrderBy(it => it, StringComparer.OrdinalIgnoreCase)
                            .ToArray()
                            ?? []
                    }
                };
                var answer = client.Request(confirmRequest);
                // Cancel and No mean the user declined, while any other answer except Yes is
                // treated as a failure.
                if (answer == UserAnswer.Cancel || answer == UserAnswer.No)
                {
                    return UnmountResult.Cancelled;
                }

                if (answer != UserAnswer.Yes)
                {
                    return UnmountResult.Failed;
                }
            }

            (target as IMountable)?.UnMount();

            return UnmountResult.Success;
        }
    }

    /// <summary>
    /// Any reported partition counts as data without reading the disk. Otherwise the first sector,
    /// at offset 0, is read into a stack buffer of the device's sector size, and the data checker
    /// decides.
    /// </summary>
    private bool HasData(IDevice target)
    {
        var partitions = __DeviceService.GetDeviceInfo(target.NameId).Partitions;
        if (partitions != null && partitions.Any())
        {
            return true;
        }

        Span<byte> buffer = stackalloc byte[target.SectorSize];
        target.Read(buffer, 0);
        return __DataChecker.CheckHasData(buffer);
    }
}
