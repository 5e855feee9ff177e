using SelmeZa.Common.Interfaces.Process;

namespace SelmeZa.BL.Process.Statistics;

/// <summary>
/// Keeps the last sampleCount samples and returns a decay-weighted average speed across them.
/// </summary>
public class AverageSpeedPerSampleCalculator
{
    readonly Queue<ISpeedStatistics.Sample> __SpeedSamples;

    readonly int __SamplesCount;

    readonly double __DecayFactor;

    // decayFactor = 0.995 - default value, seems good

    // how to set sampleCount and decayFactor:
    //         sampleCount - must be at least 5, cause slow usb flash 2.0 is speed up to ~40 sec, and 5 sec each bench gives 40/5=8 values 
    //         decayFactor - set to 1 if you want simple average, less than 1 lowers the weight of older samples

    public AverageSpeedPerSampleCalculator(int sampleCount, double decayFactor = 0.995)
    {
        __SamplesCount = sampleCount;
        __DecayFactor = decayFactor;
        __SpeedSamples = new Queue<ISpeedStatistics.Sample>(sampleCount);
    }

    public long CalculateSpeed(ISpeedStatistics.Sample sample)
    {
        //Add the new sample to the speedAdittionalSamples
        __SpeedSamples.Enqueue(sample);
        //Remove the oldest speedRatioSample if the queue is ful
        if (__SpeedSamples.Count > __SamplesCount)
            __SpeedSamples.Dequeue();

        //Calculate average that gives the weitght to the recent measures
        return GetAverage();
    }

    long GetAverage()
    {
        if (__SpeedSamples.Count < 2)
        {
            // With one sample there is no interval, so its own speed is returned. The queue is
            // never empty here because CalculateSpeed enqueues first.
            return __SpeedSamples.Peek().Speed;
        }

        var samples = __SpeedSamples.ToArray();
        double numerator = 0;
        double denominator = 0;

        int count = samples.Length;
        for (int i = 0; i < count - 1; i++)
        {
            // The newest interval gets weight 1, and each older one is multiplied by decayFactor
            // once more: 1, 0.995, 0.990…
            var decayPower = Math.Pow(__DecayFactor, count - 2 - i);

            // Each interval is timed at the speed recorded at its start. The result is weighted
            // bytes over weighted time, not a mean of speeds, and zero-speed samples are left out.
            var bytesProcessed = samples[i + 1].ByteOffset - samples[i].ByteOffset;
            if (samples[i].Speed > 0)
            {
                var timeOfOperation = bytesProcessed / (double)samples[i].Speed;
                numerator += decayPower * bytesProcessed;
                denominator += decayPower * timeOfOperation;
            }
        }
        
        if (denominator <= 0)
        {
            // If every sample was left out, the latest reported speed is returned.
            return samples[count - 1].Speed;
        }
        return (long)(numerator / denominator);
    }
}
