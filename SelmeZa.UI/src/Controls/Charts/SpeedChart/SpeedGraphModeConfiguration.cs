/*
 * Converts byte offsets and speeds to chart points, and derives axis limits and label steps for
 * one graph mode's byte range. A lock makes sure the start and end of the range are read and
 * written as a pair.
 */
using System;
using LiveChartsCore.Defaults;
using SelmeZa.Common;
using System.Linq;

namespace SelmeZa.UI.Controls.Charts.SpeedChart;

public class SpeedGraphModeConfiguration(bool usePrecissionForLimitsStep)
{
	private const int LABELS_COUNT = 4;
	private const SizeUnit Y_SIZE = SizeUnit.MB;
	private const SizeUnit X_SIZE = SizeUnit.B;
	private static readonly double[] __PossibleSteps = [1, 2, 5, 10, 20, 50, 100, 200, 500, 1000];
	private static readonly Precision XPrecision = Precision.Default;
	private static readonly Precision YPrecision = new() { MB = 3 };

	private readonly bool __UsePrecissionForLimitsStep = usePrecissionForLimitsStep;
	private readonly object __Lock = new();

	public long RangeStart { get; private set; }

	public long RangeEnd { get; private set; }

	public long RangeCount
	{
		get
		{
			lock (__Lock)
			{
				return (RangeEnd - RangeStart);
			}
		}
	}

	public ObservablePoint GetPoint(long bytes, long speed)
	{
		var x = SizeHelper.BytesToSizeUnit(bytes, X_SIZE, XPrecision);
		var y = SizeHelper.BytesToSizeUnit(speed, Y_SIZE, YPrecision);
		return new ObservablePoint(x, y);
	}
	
	private SpeedGraphLimits GetGraphLimits(long startFromBytes, long endToBytes)
	{
		SizeUnit size;
		long range = endToBytes - startFromBytes;
		long step;
		if (__UsePrecissionForLimitsStep)
		{
			size = Drawing.GetSizeUnit(range);
			var adjustedRangeCount = SizeHelper.BytesToSizeUnit(range, size, Precision.Default);
			// Picks the smallest step that leaves at most four labels: 35 units gives 35, 17.5 and
			// 7, then 3.5 at step 10. Above 4000 units no step fits, FirstOrDefault yields 0, and
			// one unit is used instead.
			var sizeStep = __PossibleSteps.FirstOrDefault(it => adjustedRangeCount / it <= LABELS_COUNT);
			step = SizeHelper.SizeUnitToBytes(sizeStep == 0 ? 1 : sizeStep, size);
		}
		else
		{
			// Without unit rounding, the range is split in four with a minimum of one byte: a
			// range of 3 gives 0, which is raised to 1.
			step = Math.Max(range / LABELS_COUNT, 1);
		}

		return new SpeedGraphLimits(startFromBytes, endToBytes, step);
	}

	public SpeedGraphLimits GetGraphLimits()
	{
		lock (__Lock)
		{
			return GetGraphLimits(RangeStart, RangeEnd);
		}
	}

	public void SetRange(long start, long end)
	{
		lock (__Lock)
		{
			RangeStart = start;
			RangeEnd = end;
		}
	}
}
