/*
 * Declares an attempt to start a CLI executable with extra arguments, returning success.
 */
namespace SelmeZa.Common.Interfaces
{
	public interface ICLIService
	{
		bool TryStartCLI(string exePath, string exeDirectory, string additionalArguments);
	}
}
