using SelmeZa.Common.Interfaces;

namespace SelmeZa.BL.Erase.Steps;

/// <summary>
/// Closes a firmware erase: on dispose the drive's cached identity is dropped, so the next listing
/// reads the erased drive afresh.
/// </summary>
public sealed class PreprocessingExecution(ISetupApiService setupApiService, string devicePath) : IDisposable
{
	public void Dispose()
	{
		if (!string.IsNullOrEmpty(devicePath))
			setupApiService.ForgetIdentity(devicePath);
	}
}
