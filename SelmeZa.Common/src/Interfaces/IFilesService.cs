/*
 * Declares FileId-based file handling: unique names, existence checks, and opening plain or raw
 * files, with optional isSplit flags and a splitSize defaulting to 0.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces
{
	public interface IFilesService
	{
		string GetUniqueFilename(FileId fileId, bool isSplit = false);

		IFile OpenFile(FileId fileId, OpenMode mode, long splitSize = 0);

		IFile OpenRawFile(FileId fileId, OpenMode mode);

		bool IsFileExist(FileId fileId, bool isSplit = false);
	}
}
