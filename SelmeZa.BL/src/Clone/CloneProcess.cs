/*
 * Clones one disk onto another by copying a configured byte range. The source disk is opened
 * read-only and the target read-write, both found from the ids in SourceTargetSettings. Validation
 * runs three checks in order: it fills in a zero byte count, checks the range, then checks the
 * target size. RunInternal passes range-bounded wrappers of both disks to ImageService, along with
 * an IO block alignment valid for both. It also passes the hash settings, the running statistics
 * and the current entity's hash. If the source reports itself as the boot drive, a message asking
 * the user to unplug it is added to the result. The process disposes its ImageService along with
 * itself.
 */
using SelmeZa.BL.Image;
using SelmeZa.BL.Process;
using SelmeZa.BL.Settings;
using SelmeZa.BL.Settings.Telemetry;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Imaging;
using Microsoft.Extensions.Logging;

namespace SelmeZa.BL.Clone;

public class CloneProcess : BaseProcess<CloneSettings>
{
    /// <summary>
    /// Dispose releases this service, so the process owns it and must not share it with other
    /// processes.
    /// </summary>
    private readonly ImageService __ImageService;

    public override ProcessType Type => ProcessType.Clone;

    /// <summary>
    /// Telemetry is created for the Clone process type here, so the base class reports under Clone.
    /// </summary>
    public CloneProcess(ILogger<BaseProcess<CloneSettings>> logger, ImageService imageService, BaseProcessParam baseProcessParam,
        IProcessOperationTelemetryFactory telemetryFactory) : base(logger, baseProcessParam, telemetryFactory.Create(ProcessType.Clone))
    {
        __ImageService = imageService;
    }

    /// <inheritdoc />
    public override IDevice SetTarget()
    {
        // The target is opened ReadWrite because the clone writes over it.
        var id = SourceTargetSettings.TargetId.FromNameId<DeviceId>();
        return DeviceService.GetDisk(id, OpenMode.ReadWrite);
    }

    /// <inheritdoc />
    public override IDevice SetSource()
    {
        // The source is opened ReadOnly, so cloning cannot change it.
        var id = SourceTargetSettings.SourceId.FromNameId<DeviceId>();
        return DeviceService.GetDisk(id, OpenMode.ReadOnly);
    }

    /// <inheritdoc />
    protected override bool RunValidation(IClient client)
    {
        // This must run first: a zero byte count is replaced by a real one, and the range check on
        // the next line depends on that value. Each check returns false right away, so later
        // checks never see invalid settings.
        if (!__ProcessSettingsValidator.SetRangeSettingBytesCountIfZero(Settings, Source, client, true)) return false;
        if (!__ProcessSettingsValidator.ValidateRangeSettings(Source, RangeSettings, Client, true)) return false;
        if (!__ProcessSettingsValidator.IsTargetDriveSizeValid(Settings, Source, Target, client, ProcessType.Clone)) return false;
        return true;
    }

    protected override async Task<ProcessResult> RunInternal(CancellationToken token)
    {
        // Both wrappers use the same offset and count, so source byte N lands at target byte N.
        // The alignment is computed at ByteOffset + ProcessedBytes, which is the current position,
        // for each disk. The larger value is used so the block size fits both disks; for example,
        // 512 on the source and 4096 on the target gives 4096.
        var imageStatus = await __ImageService.RunImage(new BoundedReadable(Source, RangeSettings.ByteOffset, RangeSettings.BytesCount),
            new BoundedWritable(Target, RangeSettings.ByteOffset, RangeSettings.BytesCount),
            GetProcessIOParameters(Math.Max(__AlignmentService.CalculateAlignment(Source, RangeSettings.ByteOffset + ProcessedBytes),
                __AlignmentService.CalculateAlignment(Target, RangeSettings.ByteOffset + ProcessedBytes))),
            Settings.HashSettings, Statistics, CurrentProcessEntity.Hash, token);
        // This runs only after the copy finishes, so a message is added only to a result that was
        // actually produced.
        AddUnplugClonedBootDriveMessage(imageStatus);
        return imageStatus;
    }

    /// <summary>Adds the safety message only when the source is actually the system's boot drive.</summary>
    private void AddUnplugClonedBootDriveMessage(ImagingResult imageStatus)
    {
        //This is check if drive is boot and we are trying to clone it we need to show suggestion do unplug after operation is completed
        var sourceDevice = DeviceService.GetDeviceInfo(SourceTargetSettings.SourceId.FromNameId<DeviceId>(), GetDevicesRequest.Cached);
        if (sourceDevice.IsBoot) imageStatus.InfoMessage = Str.Get("Stats_Unplug_Boot_Drive_Clone");
    }

    /// <summary>
    /// The started-event payload records the clone settings with the source and target NameIds.
    /// </summary>
    protected override Dictionary<string, string> GetProcessStartedPayload()
        => new ProcessStartedPayloadBuilder(DeviceService).BuildCloneSettings(Settings, Source.NameId, Target.NameId);

    public override void Dispose()
    {
        // The base class is disposed first, and then the image service this process owns.
        base.Dispose();
        __ImageService.Dispose();
    }
}
