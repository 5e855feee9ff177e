/*
 * Builds a speed-over-bytes curve. Each reported offset falls into a bucket of BytesPerPoint
 * bytes, and its speed is smoothed by the average calculator. The result is stored in a concurrent
 * dictionary keyed by bucket index. Buckets that were skipped are filled by interpolation, and
 * GetSamples hands out the live dictionary itself.
 */
using System.Collections.Concurrent;
using SelmeZa.Common.Interfaces.Process;

namespace SelmeZa.BL.Process.Statistics;

public class SpeedStatistics : ISpeedStatistics
{
    /// <summary>
    /// Keys run from 0 with no gaps, because the constructor and the gap filling both add keys in
    /// sequence, so Count is always the highest index plus one.
    /// </summary>
    private readonly ConcurrentDictionary<int, ISpeedStatistics.Sample> __Samples;
    private readonly AverageSpeedPerSampleCalculator __SamplesCalculator = new(500, 0.995);
    /// <summary>
    /// Keeps the real offset of the latest report, while the stored bucket keeps the bucket's start
    /// offset instead.
    /// </summary>
    public ISpeedStatistics.Sample LastSample { get; private set; }
    public long StartFrom { get; }
    public long BytesPerPoint { get; }

    public SpeedStatistics(long startFrom, long bytesPerPoint) : this(startFrom, bytesPerPoint, null)
    {
    }

    public SpeedStatistics(long          startFrom, long bytesPerPoint,
                           IReadOnlyList<ISpeedStatistics.Sample> samples)
    {
        BytesPerPoint = bytesPerPoint;
        __Samples = new ConcurrentDictionary<int, ISpeedStatistics.Sample>();
        // Restored samples are keyed by list position, so the list must be in bucket order
        // starting at bucket 0.
        if (samples != null)
            for (var i = 0; i < samples.Count; ++i)
                __Samples.AddOrUpdate(i, samples[i], (_, _) => samples[i]);

        StartFrom = startFrom;
    }

    public IReadOnlyDictionary<int, ISpeedStatistics.Sample> GetSamples()
    {
        return __Samples;
    }

    public void OnStatisticChanged(long byteOffset, long instantSpeed)
    {
        if ((byteOffset < 0) || (instantSpeed < 0))
            return;
        
        // Offsets arrive relative to StartFrom, and CalculateIndex subtracts StartFrom again, so
        // 350 with 100 bytes per point gives bucket 3.
        byteOffset += StartFrom;
        var index  =  CalculateIndex(byteOffset);

        var averageSpeed = __SamplesCalculator
           .CalculateSpeed(new ISpeedStatistics.Sample { ByteOffset = byteOffset, Speed = instantSpeed });

        var currentSample = new ISpeedStatistics.Sample { ByteOffset = byteOffset, Speed = averageSpeed };

        // Only growth needs filling, because a report into an existing bucket is simply
        // overwritten by ApplyMeasures.
        if (__Samples.Count <= index)
        {
            var prevIndex = __Samples.Count;
            if (prevIndex == 0)
            {
                // Bucket 0 takes the raw instant speed at StartFrom, which anchors the
                // interpolation.
                var zeroSample = new ISpeedStatistics.Sample { ByteOffset = StartFrom, Speed = instantSpeed };
                __Samples.AddOrUpdate(0, zeroSample, (_, _) => zeroSample);
                ++prevIndex;
            }


            // Starting from empty with target bucket 3, prevIndex is 1. Bucket 1 repeats the
            // bucket-0 speed, and bucket 2 gets half the gap toward the average, using integer
            // division.
            for (var i = prevIndex; i < index; ++i)
            {
                var loopSample = new ISpeedStatistics.Sample
                {
                    ByteOffset = CalculateBytesFromIndex(i),
                    Speed = (__Samples[prevIndex - 1].Speed +
                             (i - prevIndex) * (averageSpeed - __Samples[prevIndex - 1].Speed) /
                             (index - prevIndex))
                };
                __Samples.AddOrUpdate(i, loopSample, (_, _) => loopSample);
            }

            __Samples.AddOrUpdate(index, currentSample, (_, _) => currentSample);
        }

        // This overwrites the target bucket even when it already existed, so each bucket ends up
        // holding the latest average reported inside it.
        ApplyMeasures(index, averageSpeed);
        LastSample = currentSample;
    }

    private int CalculateIndex(long byteOffset)
    {
        return ((int)((byteOffset - StartFrom) / BytesPerPoint));
    }

    private long CalculateBytesFromIndex(int index)
    {
        return StartFrom + index * BytesPerPoint;
    }

    private void ApplyMeasures(int index, long averageSpeed)
    {
        __Samples[index] = new ISpeedStatistics.Sample { ByteOffset = CalculateBytesFromIndex(index), Speed = averageSpeed };
    }
}
