using SelmeZa.Common.Entities;

namespace SelmeZa.Common.Interfaces.DataSource;

/// <summary>
/// A data source backed by a file (plain, split, zip entry or zstd image).
/// </summary>
public interface IFile : IDataSource<FileId>
{
}
