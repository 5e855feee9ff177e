/*
 * Exposes the sector size of a data source as an int.
 */
namespace SelmeZa.Common.Interfaces.DataSource;

public interface IWithSectorSize
{
    int SectorSize { get; }
}
