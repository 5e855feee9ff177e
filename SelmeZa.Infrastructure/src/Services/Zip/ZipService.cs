/*
 * Opens zip archives for callers. The FileId overload opens the file through IFilesService in the
 * requested mode and then wraps it like the IFile overload does. Both wrap the file in a
 * MinizipArchive, whose Dispose disposes the file through its data source.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Infrastructure.Services.Zip.MiniZip;
namespace SelmeZa.Infrastructure.Services.Zip
{
    public class ZipService : IZipService
    {
        private readonly IFilesService __FilesService;

        public ZipService(IFilesService filesService)
        {
            __FilesService = filesService;
        }
        public IZipArchive OpenArchive(FileId fileId, OpenMode mode)
        {
            var file = __FilesService.OpenFile(fileId, mode);
            return OpenArchive(file);
        }

        public IZipArchive OpenArchive(IFile file)
        {
            return new MinizipArchive(file, __FilesService);
        }
    }
}
