/*
 * Detects when a path given for a backup or restore is actually a drive's short ID or system ID,
 * tells the user, and asks whether to continue.
 */
using SelmeZa.Common;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.UserInteraction;

using LocalStr = SelmeZa.Common.Str;

namespace SelmeZa.CLI.Interaction.Commands;

public class PathIsDriveChecker
{
	private readonly IDeviceService __DeviceService;

	public PathIsDriveChecker(IDeviceService deviceService)
	{
		__DeviceService = deviceService;
	}

	public bool CheckIfDrive(string path, ProcessType process, IClient client)
	{
		// Clone and Erase throw NotSupportedException; any process other than Restore uses the
		// backup request.
		var requestForNored = process switch
		{
			ProcessType.Clone or ProcessType.Erase => throw new NotSupportedException(
				"This checker is not meant to be used for Clone or Erase processes."),

			ProcessType.Backup => UserRequest.BackupTargetIsDrive,
			ProcessType.Restore => UserRequest.RestoreSourceIsDrive,
			_ => UserRequest.BackupTargetIsDrive,
		};

		string? propertyToUse = null;

		// The first device whose short ID or system ID equals the path exactly decides the
		// message, with the short ID checked first for each device.
		foreach (var driveInfo in __DeviceService.GetDevices(GetDevicesRequest.QuickRequest))
		{
			if (driveInfo.CliShortId == path)
			{
				propertyToUse = "CLI_PathExpected_ActualShortID";
				break;
			}

			if (driveInfo.SystemId == path)
			{
				propertyToUse = "CLI_PathExpected_ActualSystemID";
				break;
			}
		}

		if (propertyToUse == null)
		{
			return false;
		}

		client.Message(MessageType.Info, LocalStr.Get(propertyToUse, "[aquamarine3]", path));

		// When a match is found, the result is true unless the user answers Yes; with no match,
		// the user is not asked and the result is false.
		return client.Request(new UserRequestModel { UserRequest = requestForNored }) != UserAnswer.Yes;
	}
}
