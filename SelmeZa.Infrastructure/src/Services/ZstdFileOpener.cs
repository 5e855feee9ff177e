/*
 * Wraps an already opened file by calling ZstdRawFile.Open with it and the fixed argument 1.
 */
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Infrastructure.Services.Compression;

namespace SelmeZa.Infrastructure.Services;

public class ZstdFileOpener : IZstdFileOpener
{
    public IFile Open(IFile file)
    {
        return ZstdRawFile.Open(file, 1);
    }
}
