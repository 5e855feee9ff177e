namespace SelmeZa.Domain.Enums;

/// <summary>
/// Unknown is 0; stored as a number, so new types are appended.
/// </summary>
public enum DeviceType
{
    Unknown,
    Nvme,
    Sata,
    Hdd,
    EmbeddedMultimediaCard,
}
