/*
 * Declares file-system operations on paths: existence checks for files and directories, some
 * synchronous and some async with a cancellation token, creation of directories, deletion of a
 * file, full-path resolution, and opening a raw IFile in a given OpenMode.
 */
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Domain.Entities;

using System.Threading;
using System.Threading.Tasks;

namespace SelmeZa.Common.Interfaces
{
	public interface IFileOperation
	{
		bool IsFileExists(string filePath);
		Task<bool> IsDirectoryExistsAsync(string directoryPath, CancellationToken cancellationToken = default);
		Task<bool> CreateDirectoriesInPath(string path, CancellationToken token = default);
		bool CreateDirectoryIfNotExists(string path);
		bool IsDirectoryExistsFast(string directoryPath);
		void DeleteFile(string filePath);

		IFile OpenRawFile(string filePath, OpenMode mode);

		string GetFullPath(string path);
	}
}
