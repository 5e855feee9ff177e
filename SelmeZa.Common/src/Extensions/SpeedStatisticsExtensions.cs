/*
 * Averages the speed of all samples the statistics hold, returning false when there are none.
 */
using SelmeZa.Common.Interfaces.Process;
using System.Linq;

namespace SelmeZa.Common.Extensions;

public static class SpeedStatisticsExtensions
{
    public static bool TryGetAverageSpeed(this ISpeedStatistics statistics, out long averageSpeed)
    {
        var samples = statistics.GetSamples();

        if (!samples.Any())
        {
            averageSpeed = 0;
            return false;
        }

        // The mean is truncated when cast; for example, speeds 10 and 15 give 12.
        averageSpeed = (long)samples.Average(sample => sample.Value.Speed);
        return true;
    }
}
