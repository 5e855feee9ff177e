using System.Runtime.Versioning;
using SelmeZa.Infrastructure.Native.DriveConnection;
using SelmeZa.Infrastructure.Native.SCSI;

namespace SelmeZa.Infrastructure.Native.ATA.Sanitize;

[SupportedOSPlatform("windows")]
internal sealed class BridgeAtaSanitizeAccess(IDriveConnection connection, AtaUsbRoute route) : IAtaSanitizeAccess
{
    private IDriveConnection conn = connection;

    private AtaUsbRoute usbRoute = route;

    // The device register value that marks the status request sent for a return response
    private const byte STATUS_MARKER = 0x20;

    private const byte DEVICE_LBA_BIT = 1 << 6;

    // Failure when no return response could be read
    private const string NO_RETURN_RESPONSE = "the bridge returned no response information";

    // Failure when the response answers another command
    private const string FOREIGN_RESPONSE_FORMAT = "the bridge returned the registers of another command, Device 0x{0:X2}";

    public bool RequiresWinPe => false;

    public string Transport => usbRoute.Type == COMMAND_TYPE.CMD_TYPE_SAT
        ? "SAT ATA pass-through"
        : $"{usbRoute.Type} ATA pass-through";

    public bool TrySend(AtaSanitizeRequest request, out AtaReturnRegisters registers, out string failure)
    {
        // The handle stays open through the fallback read below and is disposed when TrySend
        // returns.
        using var handle = conn.OpenForCommands();

        var command = ToBridgeCommand(usbRoute.Type, request);
        if (WinSCSI.SendCommandThroughUsbBridge(handle, usbRoute, command, out registers, out failure))
            return true;

        // A SAT status request that failed without registers is read back from the
        // return response instead
        if (usbRoute.Type == COMMAND_TYPE.CMD_TYPE_SAT
            && request.Feature == AtaSanitizeCommand.FEATURE_STATUS
            && registers == default
            && TryReadStatusFromReturnResponse(handle, command, out registers, out failure))
            return true;

        return false;
    }

    private bool TryReadStatusFromReturnResponse(DriveIoHandle handle, AtaBridgeCommand command,
        out AtaReturnRegisters registers, out string failure)
    {
        // The status request is sent again with the marker in the device register, so the
        // return response read afterwards can be matched to it
        var restore = handle;
        var statusRoute = usbRoute;
        // The marker replaces the route's target so the reply's device byte can be compared with
        // it.
        statusRoute.Target = STATUS_MARKER;
        if (!WinSCSI.SendCommandThroughUsbBridge(restore, statusRoute,
                ToStatusWithoutRegisters(command), out registers, out failure))
            return false;

        if (!WinSCSI.TryReadReturnResponse(handle, out var response))
        {
            registers = default;
            failure = NO_RETURN_RESPONSE;
            return false;
        }

        // A return response left over from another command is rejected rather than read as
        // sanitize status.
        if (!IsAnswerToMarkedStatus(response))
        {
            registers = default;
            failure = string.Format(FOREIGN_RESPONSE_FORMAT, response.Device);
            return false;
        }

        // The drive can answer with a failure just the same
        if (response.Failed)
        {
            registers = response;
            failure = response.Describe();
            return false;
        }

        // The flag byte may arrive zeroed on this path, so the in-progress flag is rebuilt from
        // the progress indicator.
        registers = AtaSanitizeStatusParser.RestoreFlags(response);
        return true;
    }

    // Whether a reply names the command that was sent, by its device byte with
    // the LBA bit masked away, which not every drive sets on a reply
    internal static bool IsAnswerToMarkedStatus(in AtaReturnRegisters response)
        => (response.Device & ~DEVICE_LBA_BIT) == STATUS_MARKER;

    /// <summary>
    /// Registers are not asked for on the resend, since they come from the return response read
    /// afterwards.
    /// </summary>
    internal static AtaBridgeCommand ToStatusWithoutRegisters(in AtaBridgeCommand command)
        => command with { NeedRegisters = false, ChecksScsiStatus = true };

    // On SAT the status request is sent as a plain command and every other sanitize
    // command as an extended one
    internal static AtaBridgeCommand ToBridgeCommand(COMMAND_TYPE type, AtaSanitizeRequest request)
    {
        // Only SAT sends the non-status commands as extended; every other bridge type gets a plain
        // command.
        var extended = type == COMMAND_TYPE.CMD_TYPE_SAT
                       && request.Feature != AtaSanitizeCommand.FEATURE_STATUS;

        // The LBA is split low byte first, e.g. 0x4F57_AABB_CCDD gives DD, CC, BB for the plain
        // registers and AA, 57, 4F for the extended ones.
        return new AtaBridgeCommand(
            AtaSanitizeCommand.OPCODE,
            (byte)request.Feature,
            (byte)request.Count,
            (byte)request.Lba,
            (byte)(request.Lba >> 8),
            (byte)(request.Lba >> 16),
            0,
            false,
            0u,
            !extended,
            true,
            (byte)(request.Feature >> 8),
            (byte)(request.Count >> 8),
            (byte)(request.Lba >> 24),
            (byte)(request.Lba >> 32),
            (byte)(request.Lba >> 40),
            null,
            30u,
            extended);
    }
}
