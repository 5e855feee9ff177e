namespace SelmeZa.Domain.Enums;

/// <summary>
/// Unknown is 0; Nvme and Sata are the only named device types.
/// </summary>
public enum DeviceType
{
    Unknown,
    Nvme,
    Sata,
}
