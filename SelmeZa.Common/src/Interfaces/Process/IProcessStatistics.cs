/*
 * Progress and speed statistics for a process: Start fixes processed bytes, start offset and byte
 * count, UpdateProgress advances within them, SetPassInfo marks multi-pass runs and whether the
 * current pass writes, and Finish records the average speed. Speed, progress and time estimates
 * have setters so callers can publish them, and read and write speed histories are loaded
 * together.
 */
namespace SelmeZa.Common.Interfaces.Process;

public interface IProcessStatistics
{
    long ProcessSpeed { get; set; }
    int Progress { get; set; }
    bool IsProgressKnown { get; set; }
    long ProcessedBytes { get; }
    long ProcessStartFrom { get; }
    long ProcessBytesCount { get; }
    long TimeLeft { get; set; }
    bool IsOverEstimate { get; set; }
    long EstimatedTime { get; set; }
    int CurrentPass { get; }
    int PassCount { get; }
    bool IsCurrentPassWrite { get; }
    ISpeedStatistics ReadSpeedStatistics { get; }
    ISpeedStatistics WriteSpeedStatistics { get; }
    void Start(long processedBytes, long processStartFrom, long bytesCount);
    void UpdateProgress(long bytesProcessed, long lastByte);
    void SetPassInfo(int currentPass, int passCount, bool isWritePass);
    void LoadSpeedStatistics(ISpeedStatistics readSpeedStatistics, ISpeedStatistics writeSpeedStatistics);
    void Finish(long averageSpeed);
}
