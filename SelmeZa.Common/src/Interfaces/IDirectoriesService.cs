/*
 * Declares getters returning path strings for the log, data, download, documents, install and
 * current-process directories.
 */
namespace SelmeZa.Common.Interfaces
{
	public interface IDirectoriesService
	{
		string GetLogDirectoryPath();

		string GetDataDirectoryPath();

		string GetDownloadPath();

		string GetDocumentsPath();

		string GetInstallDirectoryPath();

		string GetCurrentProcessDirectory();
	}
}
