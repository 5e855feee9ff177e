/*
 * Declares log archiving: one overload takes no path, the other takes an archive path and returns
 * a string.
 */
namespace SelmeZa.Common.Interfaces
{
	public interface IApplicationLogsService
	{
		void ArchiveLogs();

		string ArchiveLogs(string archivePath);
	}
}
