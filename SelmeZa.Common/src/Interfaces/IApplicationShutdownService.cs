/*
 * Declares immediate or delayed async shutdown with an exit code, plus a flag for shutdown having
 * started.
 */
using System.Threading.Tasks;

namespace SelmeZa.Common.Interfaces
{
	public interface IApplicationShutdownService
	{
		void Shutdown(int exitCode = 0);

		Task ShutdownAsync(int exitCode = 0, int delayMs = 0);

		bool IsShutdownStarted {get;}
	}
}
