/*
 * Feeds process statistics to the graph devices on each update. The current pass's statistics go
 * to the device whose IsSource is false, and the read statistics go to the device whose IsSource
 * is true. It also computes a smoothed zoom offset, so the zoomed view advances gradually rather
 * than jumping to each new sample.
 */
using System;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using System.Collections.Generic;
using System.Linq;
using ISample = SelmeZa.Common.Interfaces.Process.ISpeedStatistics.Sample;

namespace SelmeZa.UI.Controls.Charts.SpeedChart;

internal class SpeedGraphUpdater(IList<SpeedGraphDevice> graphDevices)
{
	private const long SMOOTHING_ADJUSTMENT_FACTOR = 10;
	public const int SPEED_GRAPH_ANIIMATION_TIME_IN_MS = 100;

	private readonly IList<SpeedGraphDevice> __GraphDevices = graphDevices;

	public void UpdateGraphs(IProcessStatistics statistics, ProcessStatus status)
	{
		var isProcessRunning = status == ProcessStatus.Running;
		// On a read pass, both passes resolve to the read statistics.
		var firstPass = TargetStatisticsOf(statistics);
		var secondNullablePass = statistics.ReadSpeedStatistics;
		var writeStatsList = new List<ISpeedStatistics?>() { firstPass, secondNullablePass }.Where(i => i is not null).ToList();
		if (writeStatsList.Count == 0)
			return;

		// Capped at the end of the processed range.
		var nextSmoothZoomOffset = Math.Min(statistics.ProcessStartFrom + statistics.ProcessBytesCount, CalculateNextSmoothOffset(writeStatsList));
		var lastOffset = statistics.ProcessStartFrom + statistics.ProcessedBytes;
		UpdateGraphDevice(firstPass, nextSmoothZoomOffset, lastOffset, isProcessRunning, false);
		UpdateGraphDevice(secondNullablePass, nextSmoothZoomOffset, lastOffset, isProcessRunning, true);
	}

	private static ISpeedStatistics TargetStatisticsOf(IProcessStatistics statistics)
	{
		// Before any pass is counted, the process is treated as writing.
		var isWriting = statistics.PassCount <= 0 || statistics.IsCurrentPassWrite;
		return isWriting ? statistics.WriteSpeedStatistics : statistics.ReadSpeedStatistics;
	}


	private long CalculateNextSmoothOffset(List<ISpeedStatistics> statisticsList)
	{
		var speed = statisticsList.Min(x => x.LastSample.Speed);
		var avgOffset = statisticsList.Min(x => x.LastSample.ByteOffset);
		
		var lastSmoothZoomOffset = __GraphDevices.Any() ? __GraphDevices.Min(it => it.LastWrittenZoomByte) : 0;
		// Example: a last zoom byte of 1000 and a speed of 5000 give 1000+500=1500. With the
		// lowest last offset at 2500, a tenth of the 1000 gap is closed, giving 1600. The result
		// never falls below the last zoom byte.
		var ideal = lastSmoothZoomOffset + (speed * SPEED_GRAPH_ANIIMATION_TIME_IN_MS / 1000);
		
		ideal = ideal > avgOffset
			? ideal - ((ideal - avgOffset) / SMOOTHING_ADJUSTMENT_FACTOR)
			: ideal + ((avgOffset - ideal) / SMOOTHING_ADJUSTMENT_FACTOR);
		
		if (ideal < lastSmoothZoomOffset)
			ideal = lastSmoothZoomOffset;
		return ideal;
	}

	private void UpdateGraphDevice(ISpeedStatistics? statistics, long nextSmoothZoomOffset, long lastOffset, bool isProcessRunning, bool isSource)
	{
		if (statistics is null)
			return;
		var graphDevice = __GraphDevices.FirstOrDefault(i => i.IsSource == isSource);
		// A default sample makes the device skip its zoom point while the process is not running.
		var lastSample = !isProcessRunning ? new ISample() : new ISample { ByteOffset = nextSmoothZoomOffset, Speed = statistics.LastSample.Speed };
		graphDevice?.Update(statistics.GetSamples().Where(it => it.Value.ByteOffset <= lastOffset).ToDictionary(), lastSample, isProcessRunning);
	}
}
