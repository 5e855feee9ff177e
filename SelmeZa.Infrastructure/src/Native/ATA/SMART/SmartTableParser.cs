/*
 * Turns a SMART attribute data sector and its threshold sector into readings keyed by attribute
 * id. Thresholds are read first into an id-to-value map. Then each 12-byte data entry from offset
 * 2 is read and matched to its threshold by id, stopping at the first zero id or after 30 entries.
 */
namespace SelmeZa.Infrastructure.Native.ATA.SMART;

public static class SmartTableParser
{
    private const int TableOffset = 2;
    private const int EntrySize = 12;
    private const int MaxAttributeCount = 30;
	private const int RawValueSize = 6;

    public static IReadOnlyDictionary<byte, SmartAttributeReading> Parse(byte[] data, byte[] thresholds)
    {
        var result = new Dictionary<byte, SmartAttributeReading>();

        // A null or empty sector in either table returns the empty map, so no readings are built
        // from one table alone.
        if (data == null || data.Length == 0 || thresholds == null || thresholds.Length == 0)
        {
            return result;
        }

        var thresholdMap = ParseThresholds(thresholds);
        var offset = TableOffset;

        for (var i = 0; i < MaxAttributeCount; i++)
        {
            var id = data[offset];

            if (id == 0)
            {
                // Sem mais atributos válidos, tipicamente atributo 0.
                break;
            }

            // Within each 12-byte entry, byte 0 is the id, byte 3 the normalized value, byte 4 the
            // worst, and bytes 5 to 10 the raw value.
            var normalized = data[offset + 3];
            var worst = data[offset + 4];
            var raw = ReadRawValue(data, offset + 5);

            // An id absent from the threshold table leaves threshold at its default 0.
            thresholdMap.TryGetValue(id, out var threshold);

            // A repeated id overwrites the earlier reading.
            result[id] = new SmartAttributeReading(
                Id: id,
                Normalized: normalized,
                Worst: worst,
                Raw: raw,
                Threshold: threshold
            );

            offset += EntrySize;
        }

        return result;
    }

    private static Dictionary<byte, byte> ParseThresholds(byte[] thresholds)
    {
        var map = new Dictionary<byte, byte>();
        var offset = TableOffset;

        // Only the id and threshold bytes are read, so the loop also stops once an entry's second
        // byte would fall past the array.
        for (var i = 0; i < MaxAttributeCount && (offset + 1) < thresholds.Length; i++)
        {
            var id = thresholds[offset];

            if (id == 0)
            {
                break;
            }

            map[id] = thresholds[offset + 1];
            offset += EntrySize;
        }

        return map;
    }

    private static long ReadRawValue(byte[] data, int offset)
    {
        long value = 0;

        for (var i = 0; i < RawValueSize; i++)
        {
            // The bytes are little-endian, so 10 27 00 00 00 00 gives 0x2710, which is 10000.
            value |= ((long)data[offset + i]) << (8 * i);
        }

        return value;
    }
}
