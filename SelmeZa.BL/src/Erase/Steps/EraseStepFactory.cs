/*
 * Builds the ordered list of erase steps for one target from the erase settings. A mode that is
 * not an overwrite yields exactly one firmware step: Format NVM, then secure erase, with sanitize
 * as the fallback. An overwrite yields one write or verify step per effective pass. The shared
 * services and timing values come in through the constructor and are handed to each step as it is
 * created.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.BL.Erase.FormatNvm;
using SelmeZa.BL.Erase.Sanitize;
using SelmeZa.BL.Erase.SecureErase;
using SelmeZa.BL.Process;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Devices.Erase.FormatNvm;
using SelmeZa.Common.Interfaces.Devices.Erase.SecureErase;
using SelmeZa.Common.Interfaces.Devices.Erase.Sanitize;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;

namespace SelmeZa.BL.Erase.Steps;

public class EraseStepFactory(
	IDeviceService deviceService,
	AlignmentService alignmentService,
	ISanitizeService sanitizeService,
	IFormatNvmService formatNvmService,
	ISecureEraseService secureEraseService,
	IUnreadableDrives unreadableDrives,
	IBlockingCommandGuard blockingCommandGuard,
	ISetupApiService setupApiService,
	EraseStepTimings eraseStepTimings,
	ILogger<EraseProcess> logger)
{
	public IReadOnlyList<IEraseStep> Build(EraseSettings settings, IDevice target)
	{
		// Every firmware mode ends up here and returns a one-element list.
		if (!settings.Mode.IsOverwrite())
			return [CreateFirmwareStep(settings)];

		return CreatePassSteps(settings, target);
	}

	private IEraseStep CreateFirmwareStep(EraseSettings settings)
	{
		// The firmware steps address the drive by the target id from the settings; the IDevice
		// passed to Build is only used for overwrite passes.
		var targetId = settings.SourceTargetSettings.TargetId.FromNameId<DeviceId>();
		var deviceInfo = deviceService.GetDeviceInfo(targetId);

		// The order of these checks decides the step type, and any firmware mode matching neither
		// check becomes a sanitize step.
		if (settings.Mode.IsFormatNvm())
			return new FormatNvmStep(settings.Mode, deviceInfo, targetId, formatNvmService, blockingCommandGuard,
				setupApiService, logger,
				unconfirmedWait: eraseStepTimings.FormatNvmUnconfirmedWait,
				unconfirmedAttempts: eraseStepTimings.FormatNvmUnconfirmedAttempts);

		if (settings.Mode.IsSecureErase())
			return new SecureEraseStep(settings.Mode, deviceInfo, targetId, secureEraseService, blockingCommandGuard,
				setupApiService, logger,
				pollInterval: eraseStepTimings.SecureErasePollInterval,
				progressFillDelay: eraseStepTimings.SecureEraseProgressFillDelay);

		return CreateSanitizeStep(settings, deviceInfo, targetId);
	}

	private SanitizeStep CreateSanitizeStep(EraseSettings settings, Domain.Entities.DeviceInfo deviceInfo, DeviceId targetId)
		=> new(settings.Mode, settings.Pattern, deviceInfo, targetId, sanitizeService, unreadableDrives, blockingCommandGuard,
			setupApiService, logger, settings.TracksRunningSanitize, eraseStepTimings.SanitizeStatusRetryDelayMs,
			pollInterval: eraseStepTimings.SanitizePollInterval,
			overwritePollInterval: eraseStepTimings.SanitizeOverwritePollInterval);

	/// <summary>
	/// Every pass step gets the same byte count, so the runner's total is that count times the
	/// number of passes.
	/// </summary>
	private List<IEraseStep> CreatePassSteps(EraseSettings settings, IDevice target)
	{
		var range = settings.RangeSettings;
		// A BytesCount of zero means the whole device, so 0 on a 500,000,000,000-byte target gives
		// each pass 500,000,000,000 bytes.
		var totalBytes = range.BytesCount == 0 ? target.SizeInBytes : range.BytesCount;
		var passes = ErasePassSequence.Effective(settings.Passes);
		var steps = new List<IEraseStep>();

		// Any kind other than Verify produces a write step; verify steps receive only the pass
		// pattern.
		foreach (var pass in passes)
			steps.Add(pass.Kind != ErasePassKind.Verify
				? new WritePassStep(pass, totalBytes, target, range, alignmentService, eraseStepTimings.PassFinishDelay)
				: new VerifyPassStep(pass.Pattern, totalBytes, target, range, alignmentService, eraseStepTimings.PassFinishDelay));

		return steps;
	}
}
