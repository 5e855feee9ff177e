using System.Text;
using SelmeZa.Common.Interfaces.DataSource;

namespace SelmeZa.Common.Entities;

/// <summary>
/// DeviceId is a unique identifier for a device.
/// </summary>
public class DeviceId : NameId
{
    /// <summary>
    /// Prefix of the DeviceId, used to identify the type of NameId.
    /// </summary>
    public const string PREFIX = "Device:";
    
    /// <summary>
    /// Splitting relies on this character; a model or serial that contains it would break the round
    /// trip.
    /// </summary>
    private const string SEPARATOR = "⯻";
    
    /// <inheritdoc />
    protected override string Prefix => PREFIX;
    
    /// <summary>
    /// Create a DeviceId from the representation.
    /// </summary>
    /// <param name="representation">String representation of the DeviceId</param>
    /// <returns>A new DeviceID, Empty if cannot be parsed</returns>
    public static DeviceId FromRepresentation(string representation)
    { 
        try
        {
            // Text without the prefix yields the shared Empty instance and does not throw.
            if (!representation.StartsWith(PREFIX))
            {
                return Empty;
            }
        
            var nameParts = representation[PREFIX.Length..].Split(SEPARATOR);
            // Split always returns at least one element, so the Empty.Model fallback is never
            // reached.
            var model = nameParts.Length > 0 ? nameParts[0] : Empty.Model;
            var serial  = nameParts.Length > 1 ? nameParts[1] : string.Empty;
            // A missing or non-numeric size becomes 0.
            var size = nameParts.Length > 2 && Int64.TryParse(nameParts[2],out var d) ? d :0L ;
            
            return new DeviceId(model, serial, size);
        }
        catch
        {
            // Any parse failure also maps to Empty instead of propagating.
            return Empty;
        }
    }

    /// <summary>
    /// Empty DeviceId.
    /// </summary>
    public static readonly DeviceId Empty = new DeviceId("Unknown model", "Unknown serial", 0);
    
    /// <summary>
    /// The model of the device.
    /// </summary>
    public string Model { get; }
    
    /// <summary>
    /// The serial number of the device.
    /// </summary>
    public string Serial { get; }

    /// <summary>
    /// The size of the device in bytes. 
    /// </summary>
    public long Size { get; }

    /// <summary>
    /// <c>true</c> if the device is an emulator; otherwise, <c>false</c>.
    /// </summary>
    public bool IsEmulator => Serial == "emu";

    /// <summary>
    /// Initializes a new instance of the DeviceId class.
    /// </summary>
    /// <param name="model">Model of the device</param>
    /// <param name="serial">Serial of the device</param>
    /// <param name="size">Size of the device in bytes</param>
    public DeviceId(string model, string serial, long size)
    {
        Model = model;
        Serial = serial;
        Size = size;
    }

    /// <summary>
    /// Create a DeviceId from an IDevice.
    /// </summary>
    /// <param name="device">The device</param>
    /// <returns>A new instance of DeviceId</returns>
    public static DeviceId FromIDevice(IDevice device)
    {
        // Copies only model, serial and size, which is everything the identity compares.
        return new DeviceId(device.Model, device.Serial, device.SizeInBytes); 
    }

    /// <inheritdoc />
    protected override string InternalFormatId()
    {
        // Produces "Device:" + model + separator + serial + separator + size, the format
        // FromRepresentation reads back.
        return new StringBuilder()
            .Append(PREFIX)
            .Append(Model)
            .Append(SEPARATOR)
            .Append(Serial)
            .Append(SEPARATOR)
            .Append(Size)
            .ToString();
    }
    
    /// <inheritdoc />
    public override string ToString()
    {
        // Display text only; it leaves out the size, so it is not unique.
        return Model + " " + Serial;
    }
}
