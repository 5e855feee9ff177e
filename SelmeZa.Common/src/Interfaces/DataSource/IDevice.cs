/*
 * A drive data source keyed by DeviceId: readable, writable, sector-sized, with model, serial and
 * lock control.
 */
namespace SelmeZa.Common.Interfaces.DataSource;

public interface IDevice: IDataSource<Entities.DeviceId>, IReadable, IWritable, IWithSectorSize
{
    string Model { get; }
    string Serial { get; }
    bool IsDeviceAttached();
    void Unlock();
    bool Lock();
}
