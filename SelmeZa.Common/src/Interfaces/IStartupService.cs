/*
 * Declares one parameterless Init method for startup work.
 */
namespace SelmeZa.Common.Interfaces
{
	public interface IStartupService
	{
		void Init();
	}
}
