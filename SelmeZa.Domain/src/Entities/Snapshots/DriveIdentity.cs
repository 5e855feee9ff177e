namespace SelmeZa.Domain.Entities.Snapshots;

/// <summary>
/// Records compare member by member, so two identities are equal only when every field matches,
/// including however DriveUsbBridge compares.
/// </summary>
public sealed record DriveIdentity
{
    // Basic different kinds of hardware ID's (S=strict)
    public required string Model { get; init; }
    public required string Serial { get; init; }
    public required long SizeInBytes { get; init; }

    // Device identification information (default/correction of the hardware)
    public required StorageBusType BusType { get; init; }
    public required string Firmware { get; init; }
    public required string Nguid { get; init; }
    public required string Eui64 { get; init; }
    public required string Wwn { get; init; }

    // USB-Bridge information (for correction if the USB-Adapter cuts off the serial number. use: VID, PID, BcdDevice, Manufacturer)
    public required DriveUsbBridge UsbBridge { get; init; }
}
