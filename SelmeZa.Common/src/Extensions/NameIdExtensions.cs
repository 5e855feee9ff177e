using SelmeZa.Common.Entities;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.ApiModels;

namespace SelmeZa.Common.Extensions;

public static class NameIdExtensions
{
    /// <summary>
    /// Reads a representation written by NameId.Representation; the prefix picks the kind.
    /// </summary>
    public static NameId ParseNameId(this string representation)
    {
        if (representation.StartsWith(DeviceId.PREFIX))
            return DeviceId.FromRepresentation(representation);
        if (representation.StartsWith(FileId.PREFIX))
            return FileId.FromRepresentation(representation);
        throw new FormatException($"Unknown NameId: {representation}");
    }

    public static DeviceId ToDeviceId(this DeviceInfo deviceInfo)
        => new(deviceInfo.Model, deviceInfo.Serial, deviceInfo.SizeInBytes);

    public static DeviceId ToDeviceId(this DevInterfaceInfo deviceInterface)
        => new(deviceInterface.DevInfo.Model, deviceInterface.DevInfo.Serial, deviceInterface.DevInfo.SizeInBytes);

    /// <summary>
    /// Throws InvalidCastException when the id is of another kind.
    /// </summary>
    public static T FromNameId<T>(this NameId nameId) where T : NameId
        => nameId as T ?? (T)nameId.Representation.ParseNameId();

    /// <summary>
    /// The name a stored id shows: a file's path or a device's model.
    /// </summary>
    public static string GetTargetNameByNameId(this string representation)
        => representation.ParseNameId() switch
        {
            FileId f => f.Path,
            DeviceId d => d.Model,
            _ => string.Empty
        };
}
