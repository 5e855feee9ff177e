namespace SelmeZa.BL.Process.Statistics;

// This class calculates average speed during last N milliseconds.
// Each call of CalculateSpeed() saves a sample with bytesProcessed and the current time,
// removes samples older than N milliseconds (keeping at least one),
// then calculates the speed between the oldest saved sample and the new one.
public class AverageSpeedPerTimeCalculator
{
    readonly TimeSpan __Miliseconds;
    readonly Func<TimeSpan> __Elapsed;

    readonly Queue<Sample> __SpeedSamples = new();
	/// <summary>
	/// Starting at long.MinValue means the first call never clears the queue.
	/// </summary>
	long __LastByteOffset = long.MinValue;

    /// <param name="averageMiliseconds">during last N miliseconds bench will be calculated as averageMiliseconds</param>
    public AverageSpeedPerTimeCalculator(int averageMiliseconds):
        this(averageMiliseconds, StopwatchClock()) { }

    public AverageSpeedPerTimeCalculator(int averageMiliseconds, Func<TimeSpan> elapsed)
    {
        __Miliseconds = TimeSpan.FromMilliseconds(averageMiliseconds);
        __Elapsed = elapsed;
    }

    static Func<TimeSpan> StopwatchClock()
    {
        var timer = System.Diagnostics.Stopwatch.StartNew();
        return () => timer.Elapsed;
    }

    public long CalculateSpeed(long bytesProcessed)
    {
        // restart sampling when process begins again, e.g. on pause
        if (bytesProcessed < __LastByteOffset)
        {
            __SpeedSamples.Clear();
        }
        __LastByteOffset = bytesProcessed;

        var time = __Elapsed();
        // Removes speedAdittionalSamples older than the averaging interval
        while (__SpeedSamples.Count > 1 && time - __SpeedSamples.Peek().Time >= __Miliseconds)
        {
            __SpeedSamples.Dequeue();
        }

        //Add the new sample to the speedAdittionalSamples
        __SpeedSamples.Enqueue(new Sample() { Time = time, ByteOffset = bytesProcessed });

        //Calculate BytesProcessed and TimeOfOperation between the new and the oldest speedAdittionalSample
        long bytesProcessedBetweenSamples = bytesProcessed - __SpeedSamples.Peek().ByteOffset;
        var timeOfOperation = (time - __SpeedSamples.Peek().Time).TotalSeconds;
        // Returns bytes per second, for example 60 MB over 2 s gives 30 MB/s. On the first call,
        // or right after a restart, the elapsed time is zero and 0 is returned.
        return timeOfOperation > 0 ? (long)(bytesProcessedBetweenSamples / timeOfOperation) : 0;
	}

    struct Sample
    {
        public TimeSpan Time { get; init; }
        public long ByteOffset { get; init; }
    }
}
