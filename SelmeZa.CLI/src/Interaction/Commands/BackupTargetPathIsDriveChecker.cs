/*
 * Checks whether a backup target path is really a known device's short ID or system ID, warns the
 * user if so, and asks for confirmation through the client.
 */
using System.Linq;
using FluentValidation;
using SelmeZa.Common;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.UserInteraction;

namespace SelmeZa.CLI.Interaction.Commands;

public class BackupTargetPathIsDriveChecker
{
	private readonly IDeviceService __DeviceService;
	public BackupTargetPathIsDriveChecker(IDeviceService deviceService)
	{
		__DeviceService = deviceService;
	}


	public bool CheckIfDevice(string path, IClient client)
	{
		// Check if the given path is a device disk
		var confirmOverWriteToDiskRes = false;

		// Materialized once so both ID lookups scan the same device list.
		var devices = __DeviceService.GetDevices(GetDevicesRequest.LongRequest).ToList();

		if (devices.Any(x => x.CliShortId == path))
		{
			confirmOverWriteToDiskRes = true;
			client.Message(MessageType.Warning,
				Str.Get("CLI_PathExpected_ActualShortID", "[aquamarine3]", path)
			);
		}
		else if (devices.Any(x => x.SystemId == path))
		{
			// Only reached when no short ID matched, so at most one warning is shown.
			confirmOverWriteToDiskRes = true;
			client.Message(MessageType.Warning,
				Str.Get("CLI_PathExpected_ActualSystemID", "[aquamarine3]", path)
			);
		}


		// Inverted: true means a device matched and the answer was not Yes; with no match the user
		// is never asked.
		if (confirmOverWriteToDiskRes)
			return (client.Request(new UserRequestModel()
			{
				UserRequest = UserRequest.BackupTargetIsDrive,
			})
			!= UserAnswer.Yes);

		else
			return false;
	}
}
