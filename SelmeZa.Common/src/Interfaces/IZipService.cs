/*
 * Opens an IZipArchive from a FileId with an OpenMode, or from an IFile.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces;

public interface IZipService
{
    IZipArchive OpenArchive(FileId fileId, OpenMode mode);
    IZipArchive OpenArchive(IFile file);
}
