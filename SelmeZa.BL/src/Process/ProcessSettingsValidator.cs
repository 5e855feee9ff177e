/*
 * Checks a process's byte range against the sizes of the source and target drives, and adjusts it
 * where needed. Each check returns false when the range is rejected, after reporting the error
 * through the client's messages. When the target is too small, the client is asked whether to
 * continue with a shorter range. Adjusted ranges are stored by assigning a new RangeSettings
 * object that keeps the same ByteOffset and IsDiskRangedChanged. The logger is the only state the
 * instance holds.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common;
using SelmeZa.BL.Process.Statistics;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.UserInteraction;

namespace SelmeZa.BL.Process;

public class ProcessSettingsValidator
{
    readonly ILogger<ProcessSettingsValidator> __Logger;

    public ProcessSettingsValidator(ILogger<ProcessSettingsValidator> logger)
    {
        __Logger = logger;
    }

    /// <summary>
    /// Lower-cased, localized "Source" or "Target" label that is placed into error texts.
    /// </summary>
    string GetDriveName(bool isSource) => (isSource ? Str.Get("Source") : Str.Get("Target")).ToLower();

    /// <summary>
    /// A BytesCount of 0 is read as "up to the end of the source": with size 1000 and offset 200 it
    /// becomes 800. An offset at or past the size reports an error and returns false, and a
    /// non-zero count is left as it is.
    /// </summary>
    public bool SetRangeSettingBytesCountIfZero(IWithRangeSettings withRangeSettings,
        IWithSize source, IClient client, bool isSource)
    {
        if (withRangeSettings.RangeSettings.BytesCount == 0)
        {
            var bytesCount = source.SizeInBytes - withRangeSettings.RangeSettings.ByteOffset;
            if (bytesCount > 0)
            {
                // The settings object is replaced rather than edited, so offset and
                // IsDiskRangedChanged are copied across.
                withRangeSettings.RangeSettings = new RangeSettings()
                {
                    ByteOffset = withRangeSettings.RangeSettings.ByteOffset,
                    BytesCount = bytesCount,
                    IsDiskRangedChanged = withRangeSettings.RangeSettings.IsDiskRangedChanged
                };
                return true;
            }
            else
            {
                client.Message(MessageType.Error, Str.Get("ProcessSettingsValidator_BytesOffsetLargeThanSourceSize", GetDriveName(isSource)));
                return false;
            }
        }
        else
        {
            return true;
        }
    }

    public bool ValidateRangeSettings(IWithSize source,
        RangeSettings rangeProcessSettings, IClient client, bool isSource)
    {
        // Checks run in order and stop at the first failure, so a negative offset is reported only
        // if both bounds checks pass. Example: size 1000, offset 900, count 200 gives 1100 > 1000
        // and fails on the last-byte check.
        var driveName = GetDriveName(isSource);
        //Checks in by the boundaries of the range are inside the drive
        if (rangeProcessSettings.ByteOffset >= source.SizeInBytes)
        {
            client.Message(MessageType.Error, Str.Get("ProcessSettingsValidator_ByteOffsetIsLargerThanSource", driveName));

            return false;
        }
        if (rangeProcessSettings.ByteOffset + rangeProcessSettings.BytesCount > source.SizeInBytes)
        {
            client.Message(MessageType.Error, Str.Get("ProcessSettingsValidator_LastByteIsLargetThanSource", driveName));
            return false;
        }
        //Validation that does not need to check another drive

        if (rangeProcessSettings.ByteOffset < 0)
        {
            client.Message(MessageType.Error, Str.Get("ProcessSettingsValidator_ByteOffsetIsLessThan0"));
            return false;
        }
        return true;
    }

    public bool IsTargetDriveSizeValid(IWithRangeSettings withRangeSettings,
       IWithSize source, IWithSize target, IClient client, ProcessType processType)
    {
        //For backup process it is the same as the BytesCount by default (==0) but if the targetDisk.Size is lesser
        // than we need shift Backup process with that sourceOffset by targetDisk.Size
        var rangeSettings = withRangeSettings.RangeSettings;
        var byteOffset = rangeSettings.ByteOffset;
        // A zero count again means the rest of the source: with source 1000 and offset 200,
        // bytesCount is 800.
        var bytesCount = rangeSettings.BytesCount == 0 ? source.SizeInBytes - byteOffset : rangeSettings.BytesCount;
        //Size validation
        //Size differences
        if (byteOffset + bytesCount <= target.SizeInBytes)
        {
            __Logger.LogInformation($"{processType} Validation => OK. Target drive is greater or equal to the planned bytes range.");
            return true;
        }
        // Shortens the range to fit the target: with target 600, offset 200 and count 800 the
        // result is 400. A target no larger than the offset gives zero or less and is rejected.
        var newBytesCount = Math.Min(target.SizeInBytes - byteOffset, bytesCount);
        if (newBytesCount <= 0)
        {
            client.Message(MessageType.Error, Str.Get("ProcessSettingsValidator_BeyondBoundaries"));
            return false;
        }
        //Targetsizeplan validation
        __Logger.LogInformation($"Try to {processType} on target device that is smaller than planned bytes range.");

        // The request carries the full source and target sizes, not the planned range.
        var request = new UserRequestModel()
        {
            UserRequest = UserRequest.ContinueWithSmallTarget,
            ProcessType = processType,
            RequestData = new SourceTargetSizeRequestData()
            {
                SourceSizeInBytes = source.SizeInBytes,
                TargetSizeInBytes = target.SizeInBytes
            }
        };
        // Only a Yes answer shortens the stored range. Any other answer returns false and leaves
        // the settings unchanged.
        if (client.Request(request) == UserAnswer.Yes)
        {
            //Validation Successful (small bytes count)
            withRangeSettings.RangeSettings = new RangeSettings()
            {
                ByteOffset = byteOffset,
                BytesCount = newBytesCount,
                IsDiskRangedChanged = rangeSettings.IsDiskRangedChanged
            };

            __Logger.LogInformation($"Started {processType} operation when Target(${target.SizeInBytes}) is smaller than planned bytes range: "
                + $"ByteOffset = {byteOffset}, BytesCount = {bytesCount}. New BytesCount = {newBytesCount}. ");
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool CheckBackupRestoreSameDevice(IDeviceService deviceService, DeviceId device, FileId file)
    {
        // Returns false when the file's path root starts with the letter of any lettered partition
        // on the device, meaning the file lives on that same device. Partitions with an empty
        // letter are ignored.
        if (deviceService
            .GetDeviceInfo(device, GetDevicesRequest.QuickRequest)
            .Partitions
            .Where(p => p.Letter.Length > 0)
            .Any(p => Path.GetPathRoot(file.Path).StartsWith(p.Letter)))
        {
            return false;
        }
        return true;
    }
}
