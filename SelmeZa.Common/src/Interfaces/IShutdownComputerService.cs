/*
 * Declares one parameterless Init method and nothing else.
 */
namespace SelmeZa.Common.Interfaces
{
	public interface IShutdownComputerService
	{
		void Init();
	}
}
