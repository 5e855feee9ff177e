/*
 * Declares checks for whether updates are ready and whether checking is allowed.
 */
namespace SelmeZa.Common.Interfaces
{
	public interface IApplicationUpdateService
	{
		bool HasReadyUpdates();
		bool IsUpdateCheckAllowed();
	}
}
