/*
 * Runs a full Format NVM erase as a FirmwareEraseStep on an IFormatNvmDrive that is opened through
 * the format service. The constructor maps the EraseMode to a FormatNvmMode and rejects modes with
 * no mapping. Execute holds the blocking command guard for this device for the whole Format call
 * and turns cancellation into Stopped. The unconfirmed wait and attempt count are stored as given,
 * nulls included. ErrorMessage picks the user text from the FormatNvmResult and the mode name.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.BL.Erase.Steps;
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Devices.Erase.FormatNvm;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;

namespace SelmeZa.BL.Erase.FormatNvm;

/// <summary>
/// A complete <c>Format NVM</c> erase of an NVMe drive.
/// </summary>
public sealed partial class FormatNvmStep : FirmwareEraseStep<IFormatNvmDrive>
{
    private EraseMode __EraseMode;
    private DeviceInfo __DeviceInfo;
    private DeviceId __DeviceId;
    private IFormatNvmService __FormatService;
    private IBlockingCommandGuard __BlockingCommandGuard;
    private ILogger __Logger;

    private TimeSpan? __UnconfirmedWait;
    private int? __UnconfirmedAttempts;

    public FormatNvmStep(
        EraseMode mode,
        DeviceInfo deviceInfo,
        DeviceId deviceId,
        IFormatNvmService formatService,
        IBlockingCommandGuard blockingCommandGuard,
        ISetupApiService setupApiService,
        ILogger logger,
        TimeSpan? unconfirmedWait = null,
        int? unconfirmedAttempts = null) : base(setupApiService)
    {
        __EraseMode = mode;
        __DeviceInfo = deviceInfo;
        __DeviceId = deviceId;
        __FormatService = formatService;
        __BlockingCommandGuard = blockingCommandGuard;
        __Logger = logger;
        __UnconfirmedWait = unconfirmedWait;
        __UnconfirmedAttempts = unconfirmedAttempts;

        // If ToFormatNvmMode returns null for the given mode, construction fails with
        // ArgumentOutOfRangeException, so no step exists for an unmapped mode.
        __Mode = __EraseMode.ToFormatNvmMode()
            ?? throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
    }

    private readonly FormatNvmMode __Mode;

    /// <summary>
    /// This requires DeviceInfo.DevicePath to be set; the ! only silences the nullable warning.
    /// </summary>
    protected override string DevicePath => __DeviceInfo.DevicePath!;

    protected override IFormatNvmDrive OpenDrive() => __FormatService.Open(__DeviceInfo);

    protected override async Task<ProcessStatus> Execute(
        IFormatNvmDrive drive,
        EraseStepContext context,
        CancellationToken token)
    {
        // Cancellation while waiting to enter the guard or while formatting is reported as
        // Stopped, not as a failure.
        try
        {
            // The object returned by Enter is disposed when Format returns or throws, so the guard
            // is held only for the length of the format.
            using (await __BlockingCommandGuard.Enter(__DeviceInfo, token))
                return await Format(drive, context, token);
        }
        catch (OperationCanceledException)
        {
            __Logger.LogInformation("FORMAT NVM: stopped before it was sent to TARGET => {Target}", __DeviceId.Representation);
            // Stopped is returned for a cancellation from either the guard wait or Format, and
            // both are logged with the same message.
            return ProcessStatus.Stopped;
        }
    }

    /// <summary>
    /// Any result other than NotSent gets the not-finished message, so new result values fall
    /// into it.
    /// </summary>
    private static string ErrorMessage(FormatNvmResult result, string modeName)
    {
        return result switch
        {
            FormatNvmResult.NotSent => Str.Get("Erase_FormatNvm_NotStarted", modeName),

            _ => Str.Get("Erase_FormatNvm_NotFinished", modeName),
        };
    }
}
