/*
 * Declares an async check that a host and port answer, timeout defaulting to 3000 ms.
 */
using System.Threading.Tasks;

namespace SelmeZa.Common.Helpers
{
	public interface INetworkChecker
	{
		Task<bool> IsReachable(string host, int port, int timeoutMs = 3000);
	}
}
