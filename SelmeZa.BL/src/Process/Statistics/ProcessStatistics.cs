/*
 * Holds the progress and speed figures of a running process. Start records the range, computes the
 * starting percentage and seeds a 30-second speed averager. After that, each UpdateProgress call
 * feeds the new byte count to the averager and derives the speed, percentage and seconds left.
 * Finish overwrites the speed with a supplied average. The read and write speed statistics are
 * created in Start only if LoadSpeedStatistics or an earlier Start has not already set them.
 */
using SelmeZa.Common.Interfaces.Process;

namespace SelmeZa.BL.Process.Statistics;

public class ProcessStatistics : IProcessStatistics
{
    const int POINTS_PER_SPEED_STATISTIC = 1000;

    /// <inheritdoc/>
    public long ProcessSpeed { get; set; }
    /// <inheritdoc/>
    public int Progress { get; set; }
    /// <inheritdoc/>
    public long ProcessedBytes { get; set; }
    /// <inheritdoc/>
    public long ProcessStartFrom { get; set; }
    /// <inheritdoc/>
    public long ProcessBytesCount { get; set; }
    /// <inheritdoc/>
    public long TimeLeft { get; set; }
    /// <inheritdoc/>
    public bool IsOverEstimate { get; set; } = false;
    /// <inheritdoc/>
    public long EstimatedTime { get; set; }
    /// <inheritdoc/>
    public int CurrentPass { get; private set; }
    /// <inheritdoc/>
    public int PassCount { get; private set; }
    /// <inheritdoc/>
    public bool IsProgressKnown { get; set; } = true;
    /// <inheritdoc/>
    public ISpeedStatistics ReadSpeedStatistics { get; private set; } = default!;
    /// <inheritdoc/>
    public ISpeedStatistics WriteSpeedStatistics { get; private set; } = default!;
    /// <inheritdoc/>
    public bool IsCurrentPassWrite { get; private set; } = true;

    /// <summary>
    /// Speed is averaged over the most recent 30000 ms of samples.
    /// </summary>
    readonly AverageSpeedPerTimeCalculator __SpeedCalculator = new AverageSpeedPerTimeCalculator(30000);

    /// <inheritdoc/>
    public void Start(long processedBytes, long processStartFrom, long bytesCount)
    {
        ProcessedBytes = processedBytes;
        ProcessStartFrom = processStartFrom;
        ProcessBytesCount = bytesCount;
        // Example: 250 bytes already processed of 1000 gives 25. A zero count gives 0.
        Progress = bytesCount != 0 ? (int)(processedBytes * 100 / bytesCount) : 0;
        //We divide segment to POINTS_PER_SPEED_STATISTIC pieces
        long span = Math.Max(bytesCount / POINTS_PER_SPEED_STATISTIC, 1);
        // The span is bytesCount / 1000 and at least 1, so 5,000,000 bytes gives a span of 5000.
        // The ??= keeps statistics that were already loaded or created.
        ReadSpeedStatistics ??= new SpeedStatistics(processStartFrom, span);
        WriteSpeedStatistics ??= new SpeedStatistics(processStartFrom, span);
        // If the new byte count is lower than the last one seen, the averager clears its window
        // and sampling starts over.
        __SpeedCalculator.CalculateSpeed(processedBytes);
    }

    /// <inheritdoc/>
    public void UpdateProgress(long bytesProcessed, long lastByte)
    {
        ProcessSpeed = __SpeedCalculator.CalculateSpeed(bytesProcessed);
        // Example: 300 of 1200 bytes gives 25.
        Progress = (int)(bytesProcessed * 100 / lastByte);
        ProcessedBytes = bytesProcessed;
        // Speed is in bytes per second, so 900 remaining bytes at 100 bytes/s gives 9 seconds. A
        // zero speed gives 0.
        TimeLeft = ProcessSpeed > 0 ? (lastByte - bytesProcessed) / ProcessSpeed : 0;
    }

    /// <inheritdoc/>
    public void SetPassInfo(int currentPass, int passCount, bool isWritePass)
    {
        CurrentPass = currentPass;
        PassCount = passCount;
        IsCurrentPassWrite = isWritePass;
    }

    /// <inheritdoc/>
    public void Finish(long averageSpeed)
    {
        ProcessSpeed = averageSpeed;
    }

    /// <inheritdoc/>
    public void LoadSpeedStatistics(ISpeedStatistics readSpeedStatistics, ISpeedStatistics writeSpeedStatistics)
    {
        ReadSpeedStatistics = readSpeedStatistics;
        WriteSpeedStatistics = writeSpeedStatistics;
    }
}
