/*
 * Declares an asynchronous check of whether the middleware is online.
 */
using System.Threading.Tasks;

namespace SelmeZa.Common.Interfaces
{
	public interface IMiddlewareHealthChecker
	{
		Task<bool> IsMiddlewareOnline();
	}
}
