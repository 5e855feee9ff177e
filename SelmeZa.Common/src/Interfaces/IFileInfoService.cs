/*
 * Declares zip and zstd checks by path, and an extension lookup for a FileId.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces
{
	public interface IFileInfoService
	{
		bool IsZip(string path);

		bool IsZstd(string path);

		string GetFileExtension(FileId file);
	}
}
