/*
 * Formats a data source keyed by NameId with a chosen file system type and a name, as an awaitable
 * task.
 */
using System.Threading.Tasks;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Domain.Enums;

namespace SelmeZa.Common.Interfaces.Partitions;

public interface IDataSourceFormatProvider
{
    Task Format(IDataSource<NameId> dataSource, FileSystemType fileSystemType, string name);
}
