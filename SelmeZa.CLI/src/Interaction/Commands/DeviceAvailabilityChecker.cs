/*
 * Runs the checks a CLI command makes on a drive or file before starting work. Each check returns
 * true when the command must stop and false when it may go on. A null device id, or a device the
 * service cannot describe, counts as passing. Most checks tell the client why before returning
 * true. The sanitize check also returns true when a running sanitize is to be followed, handing
 * back the erase settings for it through its out parameter.
 */
using SelmeZa.BL.Erase;
using SelmeZa.BL.Erase.Sanitize;
using SelmeZa.BL.Erase.SecureErase;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Entities.UserInteraction;
using SelmeZa.Domain.Enums;
using System.IO;
using System.Linq;
using System.Threading;

namespace SelmeZa.CLI.Interaction.Commands;

// Unified availability/pre-operation checks used by the CLI commands.
public class DeviceAvailabilityChecker(
    IDeviceService deviceService,
    FoundRunningSanitizes foundRunningSanitizes,
    ActiveSanitizeEraseSettings activeSanitizeEraseSettings,
    FrozenDriveCheck frozenDriveCheck,
    EraseModeAvailabilityCheck eraseModeAvailabilityCheck)
{
    private IDeviceService __DeviceService = deviceService;
    private FoundRunningSanitizes __FoundRunningSanitizes = foundRunningSanitizes;
    private ActiveSanitizeEraseSettings __ActiveSanitizeEraseSettings = activeSanitizeEraseSettings;
    private FrozenDriveCheck __FrozenDriveCheck = frozenDriveCheck;
    private EraseModeAvailabilityCheck __EraseModeAvailabilityCheck = eraseModeAvailabilityCheck;

    /// <summary>
    /// Finds the device in the long-query list by comparing converted device ids. Any lock state
    /// other than Unlocked counts as busy and is reported with model and serial.
    /// </summary>
    public bool CheckDeviceInUse(DeviceId deviceId, IClient client)
    {
        if (deviceId is null)
            return false;

        var devInfo = __DeviceService.GetDevices(GetDevicesRequest.LongRequest)
                                      .ToList()
                                      .FirstOrDefault( x => x.ToDeviceId() == deviceId );

        if (devInfo is null)
            return false;

        if (devInfo.LockState is LockState.Unlocked)
            return false;

        client.Notify( new NotifyRequest.DeviceInUseByAnotherProcess(
                        deviceId.Model, deviceId.Serial ) );

        return true;
    }

    /// <summary>
    /// Only an Ata security lock fails. Missing device info gives false through the
    /// null-conditional.
    /// </summary>
    public bool CheckDeviceAtaLocked(DeviceId deviceId, IClient client)
    {
        var isLocked = deviceId is not null &&
                       ( __DeviceService.GetDeviceInfo( deviceId, GetDevicesRequest.LongRequest )?.SecurityLock is SecurityLock.Ata );

        if (!isLocked)
            return false;

        client.Message( MessageType.Error, Str.Get( "CLI_Device_AtaLocked",
                        deviceId.Model, deviceId.Serial ) );

        return true;
    }

    /// <summary>
    /// Overwrite modes always pass. For other modes, the mode checker returns a message when the
    /// mode cannot run on this drive, and that message is shown as is; null means the mode is
    /// available.
    /// </summary>
    public bool CheckModeUnavailable(DeviceId deviceId, EraseMode mode, IClient client)
    {
        if (mode.IsOverwrite())
            return false;

        var devInfo = deviceId is null ? null : __DeviceService.GetDeviceInfo(deviceId, GetDevicesRequest.LongRequest);
        var message = devInfo is not null ? __EraseModeAvailabilityCheck.UnavailableMessage(mode, devInfo) : null;

        if (message is null)
            return false;

        client.Message(MessageType.Error, message);
        return true;
    }

    /// <summary>
    /// Runs only when the frozen-drive check says the mode needs it. It blocks synchronously on the
    /// watcher's read. Only a Frozen status fails, and the watcher is disposed on leaving.
    /// </summary>
    public bool CheckDeviceFrozen(DeviceId deviceId, EraseMode mode, IClient client)
    {
        var devInfo = deviceId is null ? null : __DeviceService.GetDeviceInfo( deviceId, GetDevicesRequest.LongRequest );
        if (devInfo is null || !__FrozenDriveCheck.IsNeeded( mode, devInfo ))
            return false;

        using var watch = __FrozenDriveCheck.Watch( devInfo );
        if (watch.Read(CancellationToken.None).GetAwaiter().GetResult() is not FrozenDriveStatus.Frozen)
            return false;

        client.Message(
            MessageType.Error,
            Str.Get("Erase_SecureErase_Frozen", mode.GetName(devInfo.DeviceType))
        );
        return true;
    }

    public bool CheckDeviceSanitizing(DeviceId deviceId, IClient client, bool forceYes,
                                      out BL.Erase.EraseSettings? following)
    {
        // Set first so every return path leaves the out parameter assigned. It stays null unless a
        // sanitize will be followed.
        following = null;

        var devInfo = deviceId is null ? null : __DeviceService.GetDeviceInfo( deviceId, GetDevicesRequest.LongRequest );

        SanitizeStatus? status;
        // The status is assigned inside the condition; null means no running sanitize was found
        // for this device.
        if (devInfo is null || (status = __FoundRunningSanitizes.Of( devInfo )) is null)
        {
            return false;
        }

        var sanitize = new ActiveSanitize( devInfo, status );

        // Without force, the user is asked and shown the completion percentage. Any answer but Yes
        // sends a notice that the sanitize is left running and returns true with following still
        // null. With force, the prompt is skipped.
        if (!forceYes && client.Request(new UserRequestModel
                {
                    UserRequest = UserRequest.RunningSanitize,
                    ProcessType = ProcessType.Erase,
                    RequestData = new RunningSanitizeRequestData
                    {
                        Model = deviceId.Model,
                        Serial = deviceId.Serial,
                        PercentComplete = sanitize.Status.PercentComplete
                    }
                } ) is not UserAnswer.Yes)
        {
            client.Notify( new NotifyRequest.RunningSanitizeLeft(
                deviceId.Model, deviceId.Serial ) );

            return true;
        }

        if (forceYes)
        {
            client.Notify( new NotifyRequest.FollowingRunningSanitize() );
        }

        // Reached with force or a Yes answer; the erase settings for the active sanitize go back
        // to the caller to run.
        following = __ActiveSanitizeEraseSettings.For( sanitize );
        return true;
    }

    /// <summary>
    /// Tries to open the file with read-only access and share modes. Any IOException, including a
    /// missing file, counts as in use. Other exception types are not caught here.
    /// </summary>
    public bool CheckIsFileInUse(string filePath, IClient client)
    {
        try
        {
            using var stream = new FileStream(
                    filePath, FileMode.Open, OpenMode.ReadOnly.GetFileAccess(), OpenMode.ReadOnly.GetFileShare()
                );
        }
        catch (IOException)
        {
            client.Notify( new NotifyRequest.FileInUseByAnotherProcess(filePath) );
            return true;
        }

        return false;
    }
}
