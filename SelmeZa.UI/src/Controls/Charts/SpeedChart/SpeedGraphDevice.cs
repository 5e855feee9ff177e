/*
 * Holds one device's speed-graph points in two collections: AllPoints for the full-run chart and
 * ZoomPoints for the zoomed view. Update maps samples to points through the two screen modes of
 * the attached Drawing and raises events for newly added points. Nothing is recorded until
 * SetDrawing has been called. OptimizeZoomPoints trims zoom points to the left of the zoom range,
 * and LastWrittenZoomByte tracks the zoom offset the updater smooths from.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.UI.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LiveChartsCore.Defaults;
using System.Linq;
using ISample = SelmeZa.Common.Interfaces.Process.ISpeedStatistics.Sample;

namespace SelmeZa.UI.Controls.Charts.SpeedChart;

public class SpeedGraphDevice
{
	private readonly Random __Random = new();

	public long RangeEnd { get; private set; }
	public long RangeStart { get; private set; }
	public string DeviceName { get; private set; }
	public NameId Id { get; private set; }
	public bool IsSource { get; }
	public ObservableCollection<ObservablePoint> ZoomPoints { get; }
	public ObservableCollection<ObservablePoint> AllPoints { get; }

	public Drawing GraphDrawing { get; private set; }

	public event Action<SpeedGraphDevice, ObservablePoint> NewZoomPointDrawn;
	public event Action<SpeedGraphDevice, ObservablePoint> NewPointDrawn;
	public event Action UpdateGraphLimits;


	public SpeedGraphDevice(NameId deviceId, string deviceName, long rangeStart, long rangeEnd, bool isSource = true)
	{
		AllPoints = new ObservableCollection<ObservablePoint>();
		ZoomPoints = new ObservableCollection<ObservablePoint>();

		DeviceName = deviceName;
		Id = deviceId;
		RangeStart = rangeStart;
		RangeEnd = rangeEnd;
		IsSource = isSource;
	}

	public void SetDrawing(Drawing drawing)
	{
		GraphDrawing = drawing;
	}

	public void SetNewDeviceName(string deviceName)
	{
		DeviceName = deviceName;
	}

	public void Update(IReadOnlyDictionary<int, ISample> samples, ISample zoomLastSample,
		bool isProcessRunning)
	{
		UpdateDataInternal(samples, isProcessRunning);
		UpdateZoomData(zoomLastSample);
	}

	public long FirstWrittenZoomByte { get; private set; }

	public long LastWrittenZoomByte { get; private set; }

	private void UpdateZoomData(ISample lastSample)
	{
		// No zoom point is added for a default sample, which is sent while the process is not
		// running, or for an offset equal to the last one written.
		if (GraphDrawing is null || lastSample.Equals(new ISample()) || LastWrittenZoomByte == lastSample.ByteOffset)
			return;
		AddZoomPoint(lastSample.ByteOffset, lastSample.Speed);
	}

	private void AddZoomPoint(long byteOffset, long speed)
	{
		LastWrittenZoomByte = byteOffset;
		var point = GraphDrawing.ZoomScreenMode.GetPoint(byteOffset, speed);
		ZoomPoints.Add(point);
		NewZoomPointDrawn?.Invoke(this, point);
	}

	private void UpdateDataInternal(IReadOnlyDictionary<int, ISample> samples,
		bool isProcessRunning)
	{
		if (GraphDrawing is null)
			return;
		// While the process runs, the last sample may still change, so it is left out: with 5
		// samples only keys 0 to 3 are drawn. Keys are read as 0 to Count-1.
		var endCountInclusive = isProcessRunning ? samples.Count - 1 : samples.Count;
		for (var i = 0; i < endCountInclusive; i++)
		{
			var point = GraphDrawing.FullScreenMode.GetPoint(samples[i].ByteOffset, samples[i].Speed);
			if (AllPoints.Count > i)
			{
				// Existing points are replaced only when their coordinates differ, and
				// replacements raise no event.
				if (AllPoints[i].X == point.X && AllPoints[i].Y == point.Y)
					continue;
				AllPoints[i] = point;
			}
			else
			{
				AllPoints.Add(point);
				NewPointDrawn?.Invoke(this, point);
			}
		}
	}

	public void OptimizeZoomPoints()
	{
		if (ZoomPoints.Count <= 0)
			return;

		FirstWrittenZoomByte = Math.Max(ZoomPoints.Min(it => (long)it.X!.Value), GraphDrawing.ZoomScreenMode.RangeStart);
		var ignoreThreshold = GraphDrawing.ZoomScreenMode.GetPoint(FirstWrittenZoomByte, 0);
		ObservablePoint? lastRemovedPoint = null;
		// Walks forward while the point ten places ahead is still left of the zoom start, so that
		// ten points stay before the start. Example: with points at X 0, 100, …, 2900 and a start
		// of 1500, the loop stops at i=5 with X 400 marked, so five points are removed and 500 to
		// 1400 remain.
		for (var i = 0; i < ZoomPoints.Count - 10; i++)
		{
			if (ZoomPoints[i + 10].X >= ignoreThreshold.X)
				break;
			lastRemovedPoint = ZoomPoints[i];
		}

		if (lastRemovedPoint is not null)
			ZoomPoints.RemoveMany(ZoomPoints.Where(it => it.X <= lastRemovedPoint.X));
	}

	public void RefreshGraphLimits()
	{
		UpdateGraphLimits?.Invoke();
	}

	public void Clear()
	{
		AllPoints.Clear();
		ZoomPoints.Clear();
		FirstWrittenZoomByte = 0;
		LastWrittenZoomByte = 0;
	}

	public void LoadGraphState(long lastByte)
	{
		// Both bytes start at the restored offset, so smoothing resumes from there.
		FirstWrittenZoomByte = lastByte;
		LastWrittenZoomByte = lastByte;
	}
}
