/*
 * Clones one drive or file image onto another from the command line. Validate rejects a repeated
 * source or target option before the injected settings validator runs. Execute resolves the source
 * and then the target, each as either a file-backed emulated drive or a device id. It checks each
 * for being in use, ATA locked or under a running sanitize, in that order, and refuses a boot
 * target. Only when these pass does it build the clone settings, apply the force option, confirm a
 * boot source, unmount the target, start the process and map its final status to an exit code. A
 * failed step returns 1.
 */
using System;
using System.Resources;
using FluentValidation;
using Microsoft.Extensions.Logging;
using SelmeZa.BL;
using SelmeZa.BL.Clone;
using SelmeZa.BL.Erase;
using SelmeZa.BL.Settings;
using SelmeZa.Common;
using SelmeZa.Common.Emulators;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.CLI.Interaction.Settings;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.UserInteraction;
using RequestType = SelmeZa.Domain.Entities.UserInteraction.NotifyRequest;
using SelmeZa.Domain.Enums;
using Spectre.Console;
using Spectre.Console.Cli;
using System.Threading;

namespace SelmeZa.CLI.Interaction.Commands;

public class CloneCommand(ProcessFactory processFactory,
                          IUnmountService unmountService,
                          IDeviceService deviceService,
                          ILogger<CloneCommand> logger,
                          ICLIClient client,
                          IValidator<CloneCommandSettings> validator,
                          IEmulatorService emulatorService,
                          DeviceAvailabilityChecker deviceAvailabilityChecker,
                          ProcessSettingsBuilder processSettingsBuilder)
        : CLICommand<CloneCommandSettings>(processFactory, unmountService, emulatorService,
                                           client, deviceService)
{
    private readonly ILogger<CloneCommand> __Logger = logger;
    private readonly IValidator<CloneCommandSettings> __SettingsValidator = validator;
    private readonly ProcessSettingsBuilder __ProcessSettingsBuilder = processSettingsBuilder;
    private readonly DeviceAvailabilityChecker __DeviceAvailabilityChecker = deviceAvailabilityChecker;

    /// <summary>
    /// Option counting runs on the raw tokens first, so a duplicated option is reported before the
    /// settings object is validated.
    /// </summary>
    public override ValidationResult Validate(CommandContext context,
                                              CloneCommandSettings settings)
    {
        var result = ValidateForSources(context.Arguments);
        if (!result.Successful)
            return result;

        result = ValidateForTargets(context.Arguments);
        if (!result.Successful)
            return result;

        return SettingsValidator.ValidateSettings( __SettingsValidator, settings );
    }

    public override int Execute(CommandContext context,
                                CloneCommandSettings settings,
                                CancellationToken cancellationToken)
    {
        // The base Execute runs the quick device query; its return value is ignored.
        base.Execute(context, settings, cancellationToken);

        // Compares the strings as typed, before trimming or resolution, so only identical inputs
        // are caught here.
        if (settings.Source == settings.Target)
        {
            __Client.Message( MessageType.Error, Str.Get("CloneCommand_SourceAndTargetSame") );
            return 1;
        }

        DeviceId sourceId;
        // With the emulator flag, the source string is a file path registered as an emulated
        // drive. Otherwise it is trimmed and looked up as a device id, and null means GetDeviceId
        // has already warned the user.
        if (settings.SourceFileDriveEmulator)
        {
            sourceId = PrepareFileDriveEmulator(settings.Source).NameId;
        }
        else
        {
            sourceId = GetDeviceId(settings.Source.Trim());
            if (sourceId is null)
                return 1;
        }

        // The checker reports to the client itself; this method only logs and exits with 1.
        if (__DeviceAvailabilityChecker.CheckDeviceInUse(sourceId, __Client))
        {
            __Logger.LogError("Source device is in use.");
            return 1;
        }

        if (__DeviceAvailabilityChecker.CheckDeviceAtaLocked(sourceId, __Client))
        {
            __Logger.LogError("Source device is ATA locked.");
            return 1;
        }

        // A sanitize already running on the source ends the command. If the user declines, nothing
        // is followed; if following settings come back, that erase is waited on. Either way the
        // result is 1 and no clone starts.
        if (__DeviceAvailabilityChecker.CheckDeviceSanitizing(
                sourceId, __Client, settings.ForceYes, out var sourceFollowing)
        )
        {
            return FollowRunningSanitize(sourceId, sourceFollowing);
        }

        DeviceId? targetId;
        if (settings.TargetFileDriveEmulator)
        {
            targetId = PrepareFileDriveEmulator(settings.Target).NameId;
        }
        else
        {
            targetId = GetDeviceId(settings.Target.Trim());
            if (targetId is null)
                return 1;
        }

        if (targetId is null)
        {
            __Logger.LogInformation("Can't read target drive info from input => " +
                                    settings.Target);
            throw new ArgumentException("Wrong target parameter", "Target");
        }

        // A boot device is refused as the target. A device the service cannot describe yields null
        // here and passes this test.
        if (__DeviceService.GetDeviceInfo(targetId, GetDevicesRequest.LongRequest)?.IsBoot ?? false)
        {
            __Client.Message( MessageType.Error,
                Str.Get( "BootDevice_CannotBeErased" ) );
            __Logger.LogError("Boot device can't be selected as target.");
            return 1;
        }

        if (__DeviceAvailabilityChecker.CheckDeviceInUse(targetId, __Client))
        {
            __Logger.LogError("Target device is in use.");
            return 1;
        }

        if (__DeviceAvailabilityChecker.CheckDeviceAtaLocked(targetId, __Client))
        {
            __Logger.LogError("Target device is ATA locked.");
            return 1;
        }

        if (__DeviceAvailabilityChecker.CheckDeviceSanitizing(
                targetId, __Client, settings.ForceYes, out var targetFollowing)
        )
        {
            return FollowRunningSanitize(targetId, targetFollowing);
        }

        // The size options are converted to byte counts. IsDiskRangeChanged records whether a
        // partial range was asked for; offset 0 with count 0 leaves it false.
        var byteOffset = SizeHelper.GetByteSize(settings.ByteOffset);
        var bytesCount = SizeHelper.GetByteSize(settings.ByteCount);

        // The hash name is parsed ignoring case, so any casing of a DigestType member name is
        // accepted. An unknown name makes Enum.Parse throw ArgumentException.
        var cloneSettings = __ProcessSettingsBuilder.WithSourceTarget(sourceId, targetId)
                                                    .WithRangeSettings( byteOffset, bytesCount,
                                                                        IsDiskRangeChanged( byteOffset, bytesCount ) )
                                                    .WithHashSettings(
                                                        Enum.Parse<DigestType>( settings.HashType, true ) )
                                                    .WithMountTargetSettings( settings.IsMount )
                                                    .BuildCloneSettings();

        // Copies ForceYes onto the client before the boot prompt and the unmount request below.
        SetClientForceSettings( __Client, settings );

        var sourceDeviceInfo = __DeviceService.GetDeviceInfo(sourceId, GetDevicesRequest.LongRequest);

        // Если источник (Source) является диском, с которого загружена ОС,
        // запрашивается подтверждение необходимой перезагрузки:
        if (sourceDeviceInfo.IsBoot)
        {
            var requestModel = new UserRequestModel
            {
                UserRequest = UserRequest.UnplugBootDriveClone,
                ProcessType = ProcessType.Clone
            };

            // Any answer other than Yes ends the command with 1 before the target is unmounted.
            if (__Client.Request(requestModel) is not UserAnswer.Yes)
            {
                return 1;
            }
        }

        // The display id is the SystemId when the user typed it, otherwise the short CLI id. A
        // failed unmount stops the command before any process is built.
        if (!TryUnmountTarget( targetId, __Client, ProcessType.Clone,
                               ResolveTargetDisplayId(targetId, settings.Target) ))
        {
            return 1;
        }

        var process = GetProcess(__Client, ProcessType.Clone, cloneSettings);

        // The start is logged only when the factory returned a process; the wait and the exit code
        // follow either way.
        if (process is not null)
        {
            __Logger.LogInformation("Started CLONE process from Source => " +
                                    sourceId.Representation + " to TARGET => " + targetId.Representation);
        }

        // Waits on the process with both drive ids; the exit code is 0 only when the final status
        // is Success.
        return ExitCodeOf( __Client.WaitProcess( process, sourceId, targetId ) );
    }
}
