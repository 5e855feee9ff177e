/*
 * Prints all drives as a table with short ID, model, size, a boot marker, serial, drive letters
 * and system ID, followed by usage tips. An extra drive-letter tip appears only when running in
 * WinPE. When output is redirected, the console width is raised so rows stay on one line.
 */
using Microsoft.Extensions.Logging;

using SelmeZa.Common;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;

using Spectre.Console;
using Spectre.Console.Cli;

using LocalStr = SelmeZa.Common.Str;

namespace SelmeZa.CLI.Interaction.Commands;

public class ListDrivesCommand : Command
{
	private const int REDIRECTED_CONSOLE_WIDTH = 10000;

	private readonly IAnsiConsole __Console;
	private readonly IDeviceService __DeviceService;
	private readonly IWinPEService __WinPEService;
	private readonly ILogger __Logger;

	public ListDrivesCommand(ILogger<ListDrivesCommand> logger, IAnsiConsole console, IDeviceService deviceService, IWinPEService winPEService)
	{
		__Console = console;
		__DeviceService = deviceService;
		__WinPEService = winPEService;
		__Logger = logger;
	}

	public override int Execute(CommandContext context, CancellationToken cancellationToken)
	{
		__Logger.LogInformation("Fetch drives list");

		if (System.Console.IsOutputRedirected)
		{
			// When the output is redirected, then we set the width to a very high value to avoid line wraps.
			__Console.Profile.Width = REDIRECTED_CONSOLE_WIDTH;
		}

		var table = new Table().Border(TableBorder.Simple);
		table.AddColumn(LocalStr.Get("ShortId"));
		table.AddColumn(LocalStr.Get("FriendlyName"));
		table.AddColumn(LocalStr.Get("Size"));
		table.AddColumn(LocalStr.Get("Boot"), column => column.Alignment(Justify.Center));
		table.AddColumn(LocalStr.Get("SerialNumber"));
		table.AddColumn(LocalStr.Get("Partitions"));
		table.AddColumn(LocalStr.Get("SystemID"));

		foreach (var device in __DeviceService.GetDevices(GetDevicesRequest.LongRequest))
		{
			// Only partitions with a drive letter are listed, sorted and joined by spaces, for
			// example "C D". The Any check keeps Aggregate from running on an empty list.
			var partitions = device.Partitions.Where(p => p.Letter.Length > 0).OrderBy(p => p.Letter).ToList();

			// The boot column shows "+" only for the boot device, and a missing serial is shown as
			// an empty cell.
			table.AddRow(device.CliShortId, device.Model, SizeHelper.ByteSizeToString(device.SizeInBytes),
				device.IsBoot ? "+" : string.Empty, device.Serial ?? string.Empty,
				partitions.Any() ? partitions.Select(p => p.Letter).Aggregate((a, b) => a + " " + b) : string.Empty,
				device.SystemId);
		}

		__Console.Write(new Markup(Environment.NewLine + LocalStr.Get("CLI_List_Title") + Environment.NewLine));
		__Console.Write(table);

		if (__WinPEService.IsRunningInWinPE())
		{
			__Console.Write(new Markup("[yellow]" + LocalStr.Get("CLI_List_WinPE_DriveLetters_Tip") + "[/]" + Environment.NewLine + Environment.NewLine));
		}

		__Console.Write(new Markup($"[gray]{LocalStr.Get("CLI_Ids_Tip")} {LocalStr.Get("CLI_List_Tip_End")} [/]" + Environment.NewLine + Environment.NewLine));
		__Console.Write(new Markup("[gray]" + LocalStr.Get("CLI_Ids_DriveOrder_Tip") + "[/]" + Environment.NewLine + Environment.NewLine));

		return 0;
	}
}
