namespace SelmeZa.Infrastructure.Native.ATA.SMART.SmartCraft;

/// <summary>
/// How the six raw bytes of a SMART attribute are laid out and shown.
/// </summary>
public enum RawFormat
{
    Default,
    Raw8,
    Raw16,
    Raw48,
    Raw56,
    Raw64,
    Hex48,
    Hex56,
    Hex64,
    Raw16OptRaw16,
    Raw16OptAvg16,
    Raw24OptRaw8,
    Raw24DivRaw24,
    Raw24DivRaw32,
    Sec2Hour,
    Min2Hour,
    HalfMin2Hour,
    Msec24Hour32,
    Temp10X,
    TempMinMax,
}

/// <summary>
/// Names and raw formats of SMART attributes for one drive.
/// </summary>
public interface ISmartAttributeNameMap
{
    string GetAttribute(int index, string firmware);

    RawFormat GetFormat(int index, string firmware);
}

/// <summary>
/// The one place SMART attributes get their names, formats and the power-on hours from.
/// </summary>
public sealed class SmartIdentifierFacade(ISmartAttributeNameMap nameMap)
{
    private const byte POWER_ON_HOURS_ATTRIBUTE = 9;
    private const string UNKNOWN_ATTRIBUTE = "Unknown attribute";

    public string GetNameByIndex(int index, string model, string revision)
        => nameMap.GetAttribute(index, revision) ?? UNKNOWN_ATTRIBUTE;

    public RawFormat GetFormatByIndex(int index, string model, string revision)
        => nameMap.GetFormat(index, revision);

    /// <summary>
    /// Attribute 9 read in the unit its format names; null when the drive has no attribute 9.
    /// </summary>
    public long? GetPowerOnHours(in ATA_IDENTIFY_DEVICE identify, IReadOnlyDictionary<byte, SmartAttributeReading> readings)
    {
        if (!readings.TryGetValue(POWER_ON_HOURS_ATTRIBUTE, out var reading))
            return null;

        var format = nameMap.GetFormat(POWER_ON_HOURS_ATTRIBUTE, identify.CleanFirmware());
        return format switch
        {
            RawFormat.Raw48 or RawFormat.Raw24OptRaw8 or RawFormat.Min2Hour or RawFormat.Sec2Hour
                or RawFormat.HalfMin2Hour or RawFormat.Msec24Hour32 => format.GetHours(reading.Raw),
            _ => RawFormat.Raw48.GetHours(reading.Raw),
        };
    }
}
