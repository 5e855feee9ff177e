/*
 * Prints a report for one drive, either the general drive report or an identify report built from
 * NVMe or ATA identify data. If a firmware erase or sanitize is in progress, only already known
 * details are fetched instead of reading the drive, and the report marks the drive as busy.
 * Telemetry is sent whether or not a report was produced. The report goes to the terminal with
 * styling, or as JSON or plain text when JSON is requested or output is redirected. Console output
 * encoding is switched to UTF-8 without BOM while writing and then restored.
 */
using System.Text;

using Microsoft.Extensions.Logging;

using SelmeZa.BL.DriveReports;
using SelmeZa.CLI.Interaction.Settings;
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Devices.Erase;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Native.ATA;
using SelmeZa.Infrastructure.Native.NVMe;

using Spectre.Console;
using Spectre.Console.Cli;

using CliConsole = System.Console;
using LocalStr = SelmeZa.Common.Str;

namespace SelmeZa.CLI.Interaction.Commands;

public class InfoCommand : AsyncCommand<InfoCommandSettings>
{
    private readonly IAnsiConsole __Console;
    private readonly IDeviceService __DeviceService;
    private readonly IDeviceDetailsService __DeviceDetailsService;
    private readonly IProcessesRepository __ProcessesRepository;
    private readonly ITelemetryService __TelemetryService;
    private readonly IUnreadableDrives __UnreadableDrives;
    private readonly IFirmwareErasingDrives __FirmwareErasingDrives;
    private readonly ILogger __Logger;

    public InfoCommand(
        ILogger<InfoCommand> logger,
        IAnsiConsole console,
        IDeviceService deviceService,
        IDeviceDetailsService deviceDetailsService,
        IProcessesRepository processesRepository,
        ITelemetryService telemetryService,
        IUnreadableDrives unreadableDrives,
        IFirmwareErasingDrives firmwareErasingDrives)
    {
        __Console = console;
        __DeviceService = deviceService;
        __DeviceDetailsService = deviceDetailsService;
        __ProcessesRepository = processesRepository;
        __TelemetryService = telemetryService;
        __UnreadableDrives = unreadableDrives;
        __FirmwareErasingDrives = firmwareErasingDrives;
        __Logger = logger;
    }

    public override async Task<int> ExecuteAsync(CommandContext context, InfoCommandSettings settings, CancellationToken cancellationToken)
    {
        __Logger.LogInformation("Drive info for {Drive}, ID data: {IsIdData}, JSON: {IsJson}",
            settings.Drive, settings.IsIdData, settings.IsJson);

        var devices = __DeviceService.GetDevices(GetDevicesRequest.LongRequest).ToList();
        var deviceId = __DeviceService.GetDeviceIdFromId(settings.Drive);
        var device = __DeviceService.GetDeviceInfo(deviceId, GetDevicesRequest.LongRequest);

        // A drive counts as erasing if another process is firmware-erasing it or if it is
        // unreadable because it is sanitizing.
        var isErasing = __FirmwareErasingDrives.IsBeingErasedByAnotherProcess(device.SystemId) ||
                        __UnreadableDrives.ReasonOf(device.DevicePath) == UnreadableReason.Sanitizing;

        if (isErasing)
        {
            __Logger.LogInformation("Drive {Drive} is being erased with a firmware command, its details are not read", settings.Drive);
        }

        // While erasing, only known details are fetched, so the busy drive is not queried again.
        var details = isErasing
            ? await __DeviceDetailsService.GetKnownDetails(device, cancellationToken)
            : await __DeviceDetailsService.GetDetails(device, cancellationToken);

        var report = settings.IsIdData
            ? BuildIdentifyReport(device, details)
            : BuildDriveReport(device, details, isErasing);

        // JSON takes precedence over redirection: JSON requested gives "Json", redirected output
        // gives "Text", and anything else gives "Terminal". The same choice decides the writer
        // below.
        var output = settings.IsJson ? "Json" : CliConsole.IsOutputRedirected ? "Text" : "Terminal";
        // Telemetry is sent before the null check, so failed reports are recorded with Result
        // "Failed".
        FireTelemetry(settings, device, output, report != null);

        if (report == null)
        {
            // The error text depends on whether the missing report is due to a running erase or to
            // unavailable data.
            var reason = isErasing
                ? LocalStr.Get("CLI_Info_IdDataDriveErasing")
                : LocalStr.Get("CLI_Info_IdDataUnavailable");

            __Console.MarkupLine($"[red]{LocalStr.Get("Error")}:[/] {reason}");
            return 1;
        }

        // The encoding is restored in the finally block, including on the early return from the
        // terminal path.
        var previousEncoding = CliConsole.OutputEncoding;
        CliConsole.OutputEncoding = new UTF8Encoding(false);

        try
        {
            if (!settings.IsJson && !CliConsole.IsOutputRedirected)
            {
                WriteToTerminal(report);
                return 0;
            }

            CliConsole.Out.Write(DriveReportWriter.Write(report,
                settings.IsJson ? DriveReportFormat.Json : DriveReportFormat.Text));

            return 0;
        }
        finally
        {
            CliConsole.OutputEncoding = previousEncoding;
        }
    }

    private void FireTelemetry(InfoCommandSettings settings, DeviceInfo device, string output, bool isSuccess)
    {
        var telemetryEvent = DriveTelemetry.Create("CLI_Info", device);
        telemetryEvent.WithProperty("Output", output);
        telemetryEvent.WithProperty("IdData", settings.IsIdData.ToString());
        telemetryEvent.WithProperty("BusType", device.BusType.ToString());
        telemetryEvent.WithProperty("Result", isSuccess ? "Success" : "Failed");
        __TelemetryService.FireEvent(telemetryEvent);
    }

    private static void WriteToTerminal(DriveReport report)
    {
        // Output goes to a new console built on the current Console.Out, so it uses the UTF-8
        // encoding set by the caller.
        var console = AnsiConsole.Create(new AnsiConsoleSettings { Out = new AnsiConsoleOutput(CliConsole.Out) });

        foreach (var line in CliHelper.GetBanner(LocalStr.Get("Report_Title")))
        {
            console.Write(line);
        }

        console.WriteLine(LocalStr.Get("Report_Created") + ": " + DriveReportWriter.FormatCreated(report));

        foreach (var line in DriveReportWriter.GetBodyLines(report))
        {
            console.WriteLine(line.Text, StyleOf(line));
        }
    }

    /// <summary>
    /// The section title check comes first, so a line that is both a title and a busy note gets the
    /// secondary colour.
    /// </summary>
    private static Style StyleOf(DriveReportLine line) =>
        line.IsSectionTitle
            ? new Style(CliConstants.SecondaryColor)
            : line.IsBusyNote
                ? new Style(CliConstants.WarningColor)
                : Style.Plain;

    private DriveReport? BuildDriveReport(DeviceInfo device, DeviceDetails details, bool isErasing)
    {
        // A drive without a stored data-source entry reports zero for all four task counts.
        var entity = __ProcessesRepository.FindDataSource(device.ToDeviceId());

        var input = new DriveReportInput
        {
            Device = device,
            Details = details,
            TaskCounts = entity == null
                ? new DriveTaskCounts(0, 0, 0, 0)
                : new DriveTaskCounts(entity.CloneCount, entity.BackupCount, entity.RestoreCount, entity.EraseCount),
            PartitionsState = __UnreadableDrives.ReasonOf(device.DevicePath) switch
            {
                UnreadableReason.AtaLocked => DrivePartitionsState.Locked,
                UnreadableReason.Sanitizing => DrivePartitionsState.Sanitizing,
                _ when isErasing => DrivePartitionsState.Erasing,
                _ => DrivePartitionsState.Readable,
            },
            IsDriveBeingErased = isErasing,
        };

        return DriveReportBuilder.Build(input, DriveReportOptions.CommandLine, DateTime.UtcNow);
    }

    private static DriveReport? BuildIdentifyReport(DeviceInfo device, DeviceDetails? details)
    {
        // NVMe identify data is preferred; ATA is used only when there is no NVMe data.
        var nvmeIdentify = details?.NvmeIdentify;

        if (nvmeIdentify != null)
        {
            return DriveReportBuilder.BuildIdentify(device,
                NvmeIdentifyCatalog.DescribeController(nvmeIdentify.Controller),
                nvmeIdentify.Namespaces.Select(it => (it.Id, NvmeIdentifyCatalog.DescribeNamespace(it.Data))).ToList(),
                DateTime.UtcNow);
        }

        var ataIdentify = details?.AtaIdentify;

        // ATA IDENTIFY data is a 512-byte block, so shorter data is treated as unavailable and
        // yields null.
        if (ataIdentify != null && ataIdentify.Length >= 512)
        {
            return DriveReportBuilder.BuildAtaIdentify(device,
                AtaIdentifyCatalog.Describe(ataIdentify), DateTime.UtcNow);
        }

        return null;
    }
}
