/*
 * Builds a lightweight description of a clone source or target from either a DeviceInfo or an
 * IDevice, taking its identifier, size, display name and serial.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces.DataSource;

/// <summary> Light weight object for selecting a source/target for Cloning </summary>
public record DataSourceModel
{
    public required NameId Id { get; init; }

    public required long SizeInBytes { get; init; }

    public required string Name { get; init; }

    public required string Serial { get; init; }

    /// <summary>
    /// Only a FileId identifier marks the source as a file.
    /// </summary>
    public bool IsFile => Id is FileId;

    /// <summary>
    /// DeviceModel and DeviceSerial are null unless the identifier is a DeviceId.
    /// </summary>
    public string DeviceModel => (Id as DeviceId)?.Model;
    public string DeviceSerial => (Id as DeviceId)?.Serial;

    public static DataSourceModel FromDeviceInfo(DeviceInfo deviceInfo)
    {
        var nameId = deviceInfo.ToDeviceId();
        // The identifier's own size wins when positive; zero or negative falls back to the
        // reported size, e.g. 0 and 500 give 500.
        var sizeInBytes = (nameId.Size <= 0) ? deviceInfo.SizeInBytes : nameId.Size;

        return new DataSourceModel
        {
            Id = nameId,
            SizeInBytes = sizeInBytes,
            Name = deviceInfo.GetDeviceName(),
            Serial = deviceInfo.Serial
        };
    }

    public static DataSourceModel FromIDevice(IDevice device)
    {
        var nameId = device.NameId;
        long sizeInBytes = (nameId.Size <= 0) ? device.SizeInBytes : nameId.Size;

        return new DataSourceModel
        {
            Id = nameId,
            SizeInBytes = sizeInBytes,
            Name = device.GetDataSourceName(),
            Serial = device.Serial
        };
    }

    /// <summary>
    /// The text is the formatted size, with zero passed as the second argument, followed by the
    /// name.
    /// </summary>
    public override string ToString()
        => $"{SizeHelper.ByteSizeToString(SizeInBytes, 0)} - {Name}";
}
