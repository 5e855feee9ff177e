/*
 * Holds the optional serial and model plus bus type and size used to identify a device.
 */
using SelmeZa.Domain.Entities;

namespace SelmeZa.Domain.Models;

/// <summary>Record for device identification</summary>
public record DeviceIdentity
{
    public string? Serial { get; set; }
    public string? Model { get; set; }
    public StorageBusType BusType { get; set; }
    public long SizeInBytes { get; set; }
}
