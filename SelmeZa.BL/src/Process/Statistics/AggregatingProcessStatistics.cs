using SelmeZa.Common.Interfaces.Process;
using System;

namespace SelmeZa.BL.Process.Statistics;

/// <summary>
/// Presents several passes as one continuous progress story (multipass operations).
/// Processed and TimeLeft are plan-level; per-pass speed graphs (read / write)
/// are delegated unchanged.
/// </summary>
public class AggregatingProcessStatistics : IProcessStatistics
{
    private readonly IProcessStatistics __Inner;
    private readonly long __PlanBytes;
    private readonly int __PassCount;

    /// <summary>
    /// Bytes of steps already finished across passes; plan progress adds the current pass on top of
    /// this.
    /// </summary>
    private long __CompletedBytes;

    public AggregatingProcessStatistics(IProcessStatistics inner, long planBytes, int passCount)
    {
        __Inner = inner;
        __PlanBytes = planBytes;
        __PassCount = passCount;
    }

    /// <summary>
    /// Opens a pass. When a fresh graph is requested, the speed graphs are reset;
    /// otherwise the current ones are reused.
    /// </summary>
    public void BeginPass(int passNumber, bool freshGraph, bool isWritePass)
    {
        if (freshGraph)
        {
            // Passing nulls to LoadSpeedStatistics is how the graphs are reset for a new pass.
            __Inner.LoadSpeedStatistics(null, null);
        }

        __Inner.SetPassInfo(passNumber, __PassCount, isWritePass);
    }

    /// <summary>
    /// Call once a step is done, before EndPass zeroes the pass counter, or plan progress drops
    /// back.
    /// </summary>
    public void AdvanceStep(long stepBytes)
    {
        __CompletedBytes += stepBytes;
    }

    public void EndPass()
    {
        // Clear the finished pass's counters so the next pass starts from zero and
        // the finished pass's speed isn't mistaken for the new pass's.
        __Inner.Start(0, __Inner.ProcessStartFrom, __Inner.ProcessBytesCount);
        // With the pass counter at zero, plan progress equals only the completed steps.
        ApplyPlanProgress(0);
    }

    public void Start(long processedBytes, long processStartFrom, long bytesCount)
    {
        __Inner.Start(processedBytes, processStartFrom, bytesCount);
        ApplyPlanProgress(processedBytes);
    }

    public void UpdateProgress(long bytesProcessed, long lastByte)
    {
        __Inner.UpdateProgress(bytesProcessed, lastByte);
        ApplyPlanProgress(bytesProcessed);
    }

    private void ApplyPlanProgress(long passProcessed)
    {
        var totalProcessed = __CompletedBytes + passProcessed;
        // Percent of the whole plan, e.g. 300 of 1000 plan bytes gives 30. A zero plan size gives
        // 0 instead of dividing by zero.
        __Inner.Progress = __PlanBytes == 0 ? 0 : (int)(totalProcessed * 100 / __PlanBytes);
        // Time left covers the whole plan at the current pass speed, and is 0 while the speed is
        // unknown.
        __Inner.TimeLeft = __Inner.ProcessSpeed > 0
            ? (__PlanBytes - totalProcessed) / __Inner.ProcessSpeed
            : 0;
    }

    public void Finish(long averageSpeed)
    {
        __Inner.Finish(averageSpeed);
    }

    public void SetPassInfo(int currentPass, int passCount, bool isWritePass)
    {
        __Inner.SetPassInfo(currentPass, passCount, isWritePass);
    }

    public void LoadSpeedStatistics(ISpeedStatistics? readSpeedStatistics, ISpeedStatistics? writeSpeedStatistics)
    {
        __Inner.LoadSpeedStatistics(readSpeedStatistics, writeSpeedStatistics);
    }

    public long ProcessSpeed { get => __Inner.ProcessSpeed; set => __Inner.ProcessSpeed = value; }
    public int Progress { get => __Inner.Progress; set => __Inner.Progress = value; }
    public long TimeLeft { get => __Inner.TimeLeft; set => __Inner.TimeLeft = value; }
    public bool IsProgressKnown { get => __Inner.IsProgressKnown; set => __Inner.IsProgressKnown = value; }
    public bool IsOverEstimate { get => __Inner.IsOverEstimate; set => __Inner.IsOverEstimate = value; }
    public long EstimatedTime { get => __Inner.EstimatedTime; set => __Inner.EstimatedTime = value; }

    public long ProcessedBytes => __Inner.ProcessedBytes;
    public long ProcessStartFrom => __Inner.ProcessStartFrom;
    public long ProcessBytesCount => __Inner.ProcessBytesCount;

    public int CurrentPass => __Inner.CurrentPass;
    public int PassCount => __Inner.PassCount;
    public bool IsCurrentPassWrite => __Inner.IsCurrentPassWrite;

    public ISpeedStatistics ReadSpeedStatistics => __Inner.ReadSpeedStatistics;
    public ISpeedStatistics WriteSpeedStatistics => __Inner.WriteSpeedStatistics;
}
