/*
 * Declares one Lock call that returns whether the lock was obtained.
 */
namespace SelmeZa.Common.Interfaces
{
	public interface ISingleApplicationService
	{
		bool Lock();
	}
}
