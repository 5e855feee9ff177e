/*
 * Takes an IFile and returns an IFile for its zstd content.
 */
using SelmeZa.Common.Interfaces.DataSource;

namespace SelmeZa.Common.Interfaces;

public interface IZstdFileOpener
{
    IFile Open(IFile file);
}
