/*
 * Combines reading, writing and size into one data source with a covariant identifier, and adds
 * default members that derive a display name and a DataSourceModel.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB;
using System;

namespace SelmeZa.Common.Interfaces.DataSource;

public interface IDataSource<out T> : IReadable, IWithSize, IDisposable, IWritable where T : NameId
{
    T NameId { get; }

    bool IsReadOnly { get; }

    /// <summary>
    /// Files show their path and devices their model; any other identifier gets an empty name.
    /// </summary>
    public string GetDataSourceName()
        => NameId switch
        {
            FileId f => f.Path,
            DeviceId d => d.Model,
            _ => ""
        };

    public DataSourceModel GetDataSourceModel()
    {
        // Devices go through FromIDevice, while anything else gets an empty serial.
        var source = this as IDevice;
        return (source is not null) ? DataSourceModel.FromIDevice(source) :
            new()
            {
                Id = NameId,
                SizeInBytes = this.SizeInBytes,
                Name = GetDataSourceName(),
                Serial = string.Empty
            };
    }
}
