using System.IO.Compression;
using SelmeZa.Common.Interfaces.Process;

namespace SelmeZa.BL.Process.Statistics;

/// <summary>
/// Layout after the version byte: StartFrom, BytesPerPoint, sample count, then one speed per point
/// in units of the version's multiplier. A point's offset follows from its index. Version 1 kept
/// each sample's offset and speed in bytes.
/// </summary>
public partial class SpeedStatisticsSerializer
{
    public byte[] Serialize(ISpeedStatistics speed)
    {
        // Statistics that never started are stored as no graph, which readers skip.
        if (speed is null)
            return null;

        using var dataStream = new MemoryStream();
        using (var deflateStream = new DeflateStream(dataStream, CompressionLevel.Optimal, true))
        using (var writer = new BinaryWriter(deflateStream))
        {
            writer.Write(__Version);
            writer.Write(speed.StartFrom);
            writer.Write(speed.BytesPerPoint);

            var samples = speed.GetSamples();
            var count = samples.Count;
            writer.Write(count);
            for (var i = 0; i < count; ++i)
            {
                var value = samples.TryGetValue(i, out var sample) ? sample.Speed : 0;
                writer.Write((int)Math.Round((double)value / MULTIPLIER_VERSION_3));
            }
        }

        return dataStream.ToArray();
    }

    private static ISpeedStatistics DeserializeWithMultiplier(Stream stream, int multiplier)
    {
        using var reader = new BinaryReader(stream, System.Text.Encoding.UTF8, true);
        var startFrom = reader.ReadInt64();
        var bytesPerPoint = reader.ReadInt64();
        var count = reader.ReadInt32();

        var samples = new ISpeedStatistics.Sample[count];
        for (var i = 0; i < count; ++i)
        {
            samples[i] = new ISpeedStatistics.Sample
            {
                ByteOffset = startFrom + i * bytesPerPoint,
                Speed = (long)reader.ReadInt32() * multiplier
            };
        }

        return new SpeedStatistics(startFrom, bytesPerPoint, samples);
    }

    private static ISpeedStatistics DeserializeVersion1(Stream stream)
    {
        using var reader = new BinaryReader(stream, System.Text.Encoding.UTF8, true);
        var startFrom = reader.ReadInt64();
        var bytesPerPoint = reader.ReadInt64();
        var count = reader.ReadInt32();

        var samples = new ISpeedStatistics.Sample[count];
        for (var i = 0; i < count; ++i)
        {
            samples[i] = new ISpeedStatistics.Sample { ByteOffset = reader.ReadInt64(), Speed = reader.ReadInt64() };
        }

        return new SpeedStatistics(startFrom, bytesPerPoint, samples);
    }
}
