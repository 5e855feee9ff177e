using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices.Erase;
using SelmeZa.Domain.Entities;

namespace SelmeZa.BL.Erase.Steps;

/// <summary>
/// A firmware-reported erase (sanitize / sanitize overwrite / secure erase / format NVM) run on an opened
/// drive; it processes no data itself, hence the abstract hooks and the shared execution template.
/// </summary>
public abstract class FirmwareEraseStep<TDrive>(ISetupApiService setupApiService) : IEraseStep
	where TDrive : IEraseDrive
{
	/// <summary>
	/// Zero bytes marks this as a non-data step, so the runner neither counts it as a pass nor
	/// starts one for it.
	/// </summary>
	public long SizeInBytes => 0;

	public bool IsWritePass => false;

	protected abstract string DevicePath { get; }

	protected abstract TDrive OpenDrive();

	protected abstract Task<ProcessStatus> Execute(TDrive drive, EraseStepContext context, CancellationToken token);

	public async Task<ProcessStatus> Execute(EraseStepContext context, CancellationToken token)
	{
		// The drive handle is released when the method returns, after the preprocessing execution
		// below has been disposed.
		using var drive = OpenDrive();
		var result = await Execute(drive, context, token);

		// This runs after the erase whether or not it succeeded, and is disposed at once before
		// the result is returned.
		using var _ = new PreprocessingExecution(setupApiService, DevicePath);

		return result;
	}
}
