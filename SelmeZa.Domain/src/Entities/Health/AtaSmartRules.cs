/*
 * Classifies ATA SMART attributes for health checks. Fixed ID sets mark attributes as critical or
 * as counting bad sectors. Ordered ID lists pick the first usable wear or temperature reading.
 * Every lookup goes through Find, which skips attributes named Not_In_Use.
 */
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Domain.Entities.Health;

public static class AtaSmartRules
{
    private static readonly HashSet<byte> __Critical = [5, 10, 184, 187, 188, 196, 197, 198];
    private static readonly HashSet<byte> __BadSectors = [5, 197, 198];
    /// <summary>
    /// Order sets priority: the first ID present whose normalized value lies in 0–100 wins.
    /// </summary>
    private static readonly byte[] __Wear = [231, 233, 177, 169];
    private static readonly byte[] __Temperature = [194, 190];
    private static readonly byte[] __Spindle = [3, 10];
    private const int MAX_NORMALIZED_PERCENTAGE = 100;
    private const int MAX_TEMPERATURE = 120;
    private const string NOT_IN_USE_NAME = "Not_In_Use";

    public static bool IsCritical(byte id) => __Critical.Contains(id);

    public static bool CountsBadSectors(byte id) => __BadSectors.Contains(id);

    /// <summary>
    /// Reported rotation decides first. Otherwise any spindle attribute means HDD unless the drive
    /// reports solid state, so a null ata falls back to attributes alone.
    /// </summary>
    public static bool IsHdd(IReadOnlyList<SmartAttributeInfo> attributes, AtaDriveInfo? ata) =>
        ata is { IsRotating: true } || (ata?.IsSolidState != true && __Spindle.Any(id => Find(attributes, id) is not null));

    public static AtaWear? FindWear(IReadOnlyList<SmartAttributeInfo> attributes, bool isHdd) =>
        isHdd
            ? null
            : __Wear
                .Select(id => Find(attributes, id))
                .Where(it => it?.Normalized is >= 0 and <= MAX_NORMALIZED_PERCENTAGE)
                .Select(it => new AtaWear(it!, (int)it!.Normalized))
                .FirstOrDefault();

    public static int? FindTemperature(IReadOnlyList<SmartAttributeInfo> attributes)
    {
        var temperature = __Temperature.Select(id => Find(attributes, id)).FirstOrDefault(it => it is not null);
        // Only the low byte of the raw value is used, e.g. raw 0x2A0000002D gives 45; zero or
        // above 120 yields null.
        var value = (int)((temperature?.RawValue ?? 0) & 0xFF);
        return temperature is not null && value is > 0 and <= MAX_TEMPERATURE ? value : null;
    }

    public static SmartAttributeInfo? Find(IReadOnlyList<SmartAttributeInfo>? attributes, byte id) => attributes?.FirstOrDefault(it => it.Id == id && it.Name != NOT_IN_USE_NAME);
}
