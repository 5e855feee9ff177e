/*
 * Runs the erase command. Validate checks the target arguments and then the settings. Execute
 * resolves the target, either a file drive emulator or a device ID, and stops with exit code 1 if
 * the target is the boot device, in use, ATA locked, lacks the requested mode, or is frozen for a
 * secure erase. A target that is already sanitizing is followed instead of being erased again.
 * Otherwise the range, pass plan and post-erase file system go through the injected
 * ProcessSettingsBuilder. The target is then unmounted, and the erase process is started and
 * waited on to produce the exit code.
 */
using FluentValidation;

using Microsoft.Extensions.Logging;

using SelmeZa.BL;
using SelmeZa.BL.Erase;
using SelmeZa.BL.Settings;
using SelmeZa.CLI.Interaction.Settings;
using SelmeZa.Common;
using SelmeZa.Common.Emulators;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Entities.UserInteraction;
using SelmeZa.Domain.Enums;

using Spectre.Console;
using Spectre.Console.Cli;

using LocalStr = SelmeZa.Common.Str;

namespace SelmeZa.CLI.Interaction.Commands;

public class EraseCommand : CLICommand<EraseCommandSettings>
{
	private readonly ProcessSettingsBuilder __ProcessSettingsBuilder;
	private readonly DeviceAvailabilityChecker __DeviceAvailabilityChecker;
	private readonly ILogger<EraseCommand> __Logger;
	private readonly IValidator<EraseCommandSettings> __SettingsValidator;

	public EraseCommand(
		ILogger<EraseCommand> logger,
		IDeviceService deviceService,
		ProcessFactory processFactory,
		IUnmountService unmountService,
		ICLIClient consoleApplication,
		IValidator<EraseCommandSettings> validator,
		IEmulatorService emulatorService,
		DeviceAvailabilityChecker deviceAvailabilityChecker,
		ProcessSettingsBuilder processSettingsBuilder) : base(processFactory, unmountService, emulatorService, consoleApplication, deviceService)
	{
		__Logger = logger;
		__SettingsValidator = validator;
		__ProcessSettingsBuilder = processSettingsBuilder;
		__DeviceAvailabilityChecker = deviceAvailabilityChecker;
	}

	public override ValidationResult Validate(CommandContext context, EraseCommandSettings settings)
	{
		// Target arguments are checked first, so the settings validator runs only once they pass.
		var targetsValidation = ValidateForTargets(context.Arguments);

		if (!targetsValidation.Successful)
		{
			return targetsValidation;
		}

		// Arguments are stored on the settings only after the target check succeeds and before the
		// settings are validated.
		settings.Arguments = context.Arguments;
		return SettingsValidator.ValidateSettings(__SettingsValidator, settings);
	}

	public override int Execute(CommandContext context, EraseCommandSettings settings, CancellationToken cancellationToken)
	{
		// The base step runs before anything else and its return value is ignored.
		base.Execute(context, settings, cancellationToken);

		var eraseMode = EraseModeParser.Resolve(settings.EraseMode);
		DeviceId? target;

		if (settings.TargetFileDriveEmulator)
		{
			// An emulated file drive is prepared from the raw target text and used through its
			// NameId; only device targets can fail lookup below.
			target = PrepareFileDriveEmulator(settings.Target!).NameId;
		}
		else
		{
			target = GetDeviceId(settings.Target!.Trim());

			if (target == null)
			{
				return 1;
			}
		}

		// A null device info counts as not boot, so only a device that reports IsBoot is refused
		// here.
		if (__DeviceService.GetDeviceInfo(target, GetDevicesRequest.QuickRequest)?.IsBoot ?? false)
		{
			__Client.Message(MessageType.Error, LocalStr.Get("BootDevice_CannotBeErased"));
			__Logger.LogError("Boot device can't be selected as target.");
			return 1;
		}

		if (__DeviceAvailabilityChecker.CheckDeviceInUse(target, __Client))
		{
			__Logger.LogError("Target device is in use.");
			return 1;
		}

		if (__DeviceAvailabilityChecker.CheckDeviceAtaLocked(target, __Client))
		{
			__Logger.LogError("Target device is ATA locked.");
			return 1;
		}

		// A sanitize already running on the target is followed instead of starting a new erase,
		// and its result becomes the exit code. This check comes before the mode checks, so it
		// applies to any requested mode.
		if (__DeviceAvailabilityChecker.CheckDeviceSanitizing(target, __Client, settings.ForceYes, out var sanitizeSettings))
		{
			return FollowRunningSanitize(target, sanitizeSettings);
		}

		if (__DeviceAvailabilityChecker.CheckModeUnavailable(target, eraseMode, __Client))
		{
			__Logger.LogError("Erase mode {Mode} is unavailable on target device.", eraseMode);
			return 1;
		}

		// Frozen state is checked only for secure erase modes; overwrite modes skip it.
		if (eraseMode.IsSecureErase() && __DeviceAvailabilityChecker.CheckDeviceFrozen(target, eraseMode, __Client))
		{
			__Logger.LogError("Target device is frozen.");
			return 1;
		}

		var byteOffset = SizeHelper.GetByteSize(settings.ByteOffset);
		var byteCount = SizeHelper.GetByteSize(settings.ByteCount);
		var postEraseFileSystem = FileSystemTypeFromSettings(settings);
		var passPlan = ErasePassPlanParser.Parse(settings);

		// The range flag is computed from the parsed offset and count. BuildEraseSettings receives
		// the passes and the post-erase file system after the builder has been given target,
		// range, mount, mode and plan mode.
		var eraseSettings = __ProcessSettingsBuilder
			.WithTarget(target)
			.WithRangeSettings(byteOffset, byteCount, IsDiskRangeChanged(byteOffset, byteCount))
			.WithMountTargetSettings(settings.IsMount)
			.WithEraseMode(eraseMode)
			.WithErasePlanMode(passPlan.Mode)
			.BuildEraseSettings(passPlan.Passes, postEraseFileSystem);

		// Force settings are applied to the client before unmounting and starting the process,
		// since both use that client.
		SetClientForceSettings(__Client, settings);

		// If the target cannot be unmounted, the command returns 1 and no process is created.
		if (!TryUnmountTarget(target, __Client, ProcessType.Erase, ResolveTargetDisplayId(target, settings.Target!)))
		{
			return 1;
		}

		var process = GetProcess<EraseSettings>(__Client, ProcessType.Erase, eraseSettings);

		if (process != null)
		{
			__Logger.LogInformation($"ERASE process was started on TARGET => {target!.Representation}, MODE => {eraseMode}, PASSES => {FormatPasses(passPlan)}");

			// A pattern longer than a sector only raises a warning and the erase continues. For
			// example, a 512-byte sector with a 1024-byte longest pattern warns, while a 4096-byte
			// sector does not. This applies only to overwrite modes whose target is an IDevice.
			if (eraseMode.IsOverwrite() && process.Target is IDevice targetDevice &&
				targetDevice.SectorSize < passPlan.LongestPatternInBytes)
			{
				__Client.Message(MessageType.Warning, LocalStr.Get("CLI_Erase_PatternTooLong"));
			}
		}

		// This line is reached whether or not a process was created; the wait result is mapped to
		// the exit code.
		return ExitCodeOf(__Client.WaitProcess(process, target!, null));
	}

	private static string FormatPasses(ErasePassPlan plan) =>
		string.Join(", ", plan.Passes.Select(FormatPass));

	/// <summary>
	/// Random and verify passes are named, and other passes show their pattern text, so a plan of
	/// random, pattern, verify logs as "random, &lt;pattern&gt;, verify".
	/// </summary>
	private static string FormatPass(ErasePass pass) => pass.Kind switch
	{
		ErasePassKind.Random => "random",
		ErasePassKind.Verify => "verify",
		_ => pass.Pattern!,
	};

	/// <summary>
	/// Matching ignores case, so "ExFAT" gives exFAT. Empty or unknown names such as "fat32" give
	/// None.
	/// </summary>
	private FileSystemType FileSystemTypeFromSettings(EraseCommandSettings settings)
	{
		if (string.IsNullOrEmpty(settings.FileSystemAfterErase))
		{
			return FileSystemType.None;
		}

		return settings.FileSystemAfterErase.ToLower() switch
		{
			"ntfs" => FileSystemType.NTFS,
			"exfat" => FileSystemType.exFAT,
			_ => FileSystemType.None,
		};
	}
}
