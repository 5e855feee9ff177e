/*
 * Base class for the CLI commands. It holds the process factory, the unmount, emulator and device
 * services, and the client, all passed in by the derived command. It also supplies steps those
 * commands share. The clone command uses it in a fixed order: count the raw source and target
 * options, call the base Execute, and resolve the typed input into device ids. It then unmounts
 * the target, builds a process through the factory and maps the final process status to an exit
 * code. Every device lookup here queries the device service again; nothing is cached in this
 * class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelmeZa.BL;
using SelmeZa.BL.Settings;
using SelmeZa.Common;
using SelmeZa.Common.Emulators;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Models;
using SelmeZa.CLI.Interaction.Settings;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using static SelmeZa.Domain.Entities.UserInteraction.NotifyRequest;
using SelmeZa.Domain.Entities.UserInteraction;
using SelmeZa.Domain.Enums;
using Spectre.Console;
using Spectre.Console.Cli;
using IDevice = SelmeZa.Common.Interfaces.DataSource.IDevice;

namespace SelmeZa.CLI.Interaction.Commands;

public abstract class CLICommand<T> : Command<T>
    where T : CommandSettings
{
    private readonly ProcessFactory __ProcessFactory;
    private readonly IUnmountService __UnmountService;
    private readonly IEmulatorService __EmulatorService;

    protected readonly IDeviceService __DeviceService;
    protected readonly ICLIClient __Client;

    protected CLICommand(ProcessFactory processFactory,
                         IUnmountService unmountService,
                         IEmulatorService emulatorService,
                         ICLIClient client,
                         IDeviceService deviceService)
    {
        __ProcessFactory = processFactory;
        __UnmountService = unmountService;
        __EmulatorService = emulatorService;
        __Client = client;
        __DeviceService = deviceService;
    }

    /// <summary>
    /// Packs client, process type and settings into factory parameters. The result is nullable, so
    /// callers must cope with the factory building no process.
    /// </summary>
    protected virtual IProcess? GetProcess<TImageSetting>(IClient client,
                                                          ProcessType processType,
                                                          TImageSetting settings)
        where TImageSetting : IBaseSettings
    {
        var factoryParams = new ProcessFactoryParams<TImageSetting>
        {
            Client = client,
            ProcessType = processType,
            ProcessSettings = settings
        };

        return __ProcessFactory.GetProcess(factoryParams);
    }

    /// <summary>
    /// Used after a sanitize check has stopped a command. With no follow-up settings it returns at
    /// once. Otherwise it runs an erase process with those settings against the target and waits
    /// for it. Both paths return 1.
    /// </summary>
    protected int FollowRunningSanitize(DeviceId target, BL.Erase.EraseSettings? following)
    {
        if (following is null)
            return 1;

        var process = GetProcess(__Client, ProcessType.Erase, following);
        __Client.WaitProcess(process, target, null);

        return 1;
    }

    /// <summary>
    /// Success maps to 0; every other status maps to 1.
    /// </summary>
    protected static int ExitCodeOf(ProcessStatus status)
        => status is ProcessStatus.Success ? 0 : 1;

    /// <summary>
    /// Returns true only for UnmountResult.Success. An exception from the unmount service is
    /// swallowed after an error message to the client. Any other result returns false without a
    /// message from this method.
    /// </summary>
    protected bool TryUnmountTarget(NameId target, IClient client, ProcessType processType,
                                    string? selectedTargetId = null)
    {
        try
        {
            return __UnmountService.UnmountTarget( target, client, processType, selectedTargetId ) is UnmountResult.Success;
        }
        catch (Exception)
        {
            __Client.Message( MessageType.Error, Str.Get("Unmount_Target_Device_Error") );
            return false;
        }
    }

    protected IDevice PrepareFileDriveEmulator(string path)
    {
        return __EmulatorService.AddFileEmulator( path );
    }

    /// <summary>
    /// Only clients implementing IForceSettingsClient are changed. Their ForceSettings object is
    /// created if it is null, and then only YesForce is overwritten from the ForceYes option.
    /// </summary>
    protected virtual void SetClientForceSettings(IClient client, RangeCommandSettings settings)
    {
        if (client is not IForceSettingsClient forcedClient)
            return;

        if (forcedClient.ForceSettings is null)
            forcedClient.ForceSettings = new();

        forcedClient.ForceSettings.YesForce = settings.ForceYes;
    }

    /// <summary>
    /// Counts exact tokens in the raw argument list, so "-s a -s b" counts 2 and fails, while one
    /// occurrence or none passes.
    /// </summary>
    protected ValidationResult ValidateForSources(IReadOnlyList<string> arguments)
    {
        if (arguments.Count(x => x is "-s" or "--source") > 1)
            return ValidationResult.Error( Str.Get( "CLI_CantRecognizeArgument" ) );

        return ValidationResult.Success();
    }

    protected ValidationResult ValidateForTargets(IReadOnlyList<string> arguments)
    {
        if (arguments.Count(x => x is "-t" or "--target") > 1)
            return ValidationResult.Error( Str.Get( "CLI_CantRecognizeArgument" ) );

        return ValidationResult.Success();
    }

    /// <summary>
    /// Runs a quick device query and turns it into a list that is not kept, then returns 0. The
    /// clone command calls it first and ignores the value.
    /// </summary>
    public override int Execute(CommandContext context, T settings,
                                CancellationToken cancellationToken)
    {
        __DeviceService.GetDevices(GetDevicesRequest.QuickRequest).ToList();

        return 0;
    }

    /// <summary>
    /// Matches when the id equals the part of a device's SystemId before the first '&amp;'. For a
    /// SystemId "A&amp;B&amp;C", only "A" matches. Uses the long device query.
    /// </summary>
    private bool IsPartOfSystemId(string id)
        => __DeviceService.GetDevices(GetDevicesRequest.LongRequest)
                          .ToList()
                          .Any(x => x.SystemId.Split('&')[0] == id);

    /// <summary>
    /// Resolves the id through the device service. If the device is unknown but the id equals the
    /// leading part of some SystemId, it warns the client and returns null, so callers must test
    /// for null. Any other unknown id rethrows DeviceNotFoundException.
    /// </summary>
    protected DeviceId? GetDeviceId(string id)
    {
        try
        {
            return __DeviceService.GetDeviceIdFromId(id);
        }
        catch (DeviceNotFoundException)
        {
            if (IsPartOfSystemId(id))
            {
                __Client.Message( MessageType.Warning, Str.Get( "CLI_WrapSystemId", "[aquamarine3]", id ) );
                return null!;
            }

            throw;
        }
    }

    /// <summary>
    /// True when the range starts past zero or has a positive length. Offset 0 with count 0 gives
    /// false; offset 512 with count 0 gives true.
    /// </summary>
    protected bool IsDiskRangeChanged(long byteOffset, long bytesCount)
        => byteOffset != 0 || bytesCount > 0;

    /// <summary>
    /// Возвращает id целевого устройства для отображения.
    /// Если selectedTargetId совпадает с SystemId устройства, возвращает SystemId,
    /// иначе — короткий CLI-id. Если устройство не найдено — обрезанный selectedTargetId.
    /// </summary>
    protected string ResolveTargetDisplayId(DeviceId target, string? selectedTargetId)
    {
        var devInfo = __DeviceService.GetDeviceInfo(target, GetDevicesRequest.LongRequest);

        if (devInfo is null)
            return selectedTargetId?.Trim()!;

        var selected = selectedTargetId?.Trim();

        // The comparison ignores letter case, so input that differs from SystemId only in case
        // still returns the device's own SystemId spelling. Blank or null input falls through to
        // the short id.
        if (!string.IsNullOrWhiteSpace( selected ) &&
            selected.Equals( devInfo.SystemId, StringComparison.OrdinalIgnoreCase ))
        {
            return devInfo.SystemId;
        }

        return devInfo.CliShortId;
    }
}
