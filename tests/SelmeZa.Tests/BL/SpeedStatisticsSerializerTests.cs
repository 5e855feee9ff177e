/*
 * Checks that saved speed statistics are read back with the same start offset, point width and
 * samples, and that null serializes to null.
 */
using SelmeZa.BL.Process.Statistics;
using SelmeZa.Common.Interfaces.Process;
using Xunit;

namespace SelmeZa.Tests.BL;

public class SpeedStatisticsSerializerTests
{
    [Fact]
    public void SavedSpeedStatistics_ReadBackTheSame()
    {
        // Offsets are 4096, 5120, 6144 and 7168, and the speeds are 102400, 256000, 0 and 4194304;
        // the zero speed must also survive.
        var samples = new[] { 100L, 250L, 0L, 4096L }
            .Select((kib, i) => new ISpeedStatistics.Sample { ByteOffset = 4096 + i * 1024L, Speed = kib * 1024 })
            .ToList();
        var serializer = new SpeedStatisticsSerializer();

        var read = serializer.Deserialize(serializer.Serialize(new SpeedStatistics(4096, 1024, samples)));

        Assert.Equal(4096, read.StartFrom);
        Assert.Equal(1024, read.BytesPerPoint);
        // GetSamples gives key/value pairs in no order promised here, so they are sorted by key
        // before being compared.
        Assert.Equal(samples, read.GetSamples().OrderBy(it => it.Key).Select(it => it.Value));
        Assert.Null(serializer.Serialize(null));
    }
}
