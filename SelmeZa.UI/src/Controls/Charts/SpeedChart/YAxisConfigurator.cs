/*
 * Sets the speed axis separators and top limit from the highest point in the visible collection of
 * every device.
 */
using LiveChartsCore.Kernel.Sketches;
using System.Collections.Generic;
using System.Linq;

namespace SelmeZa.UI.Controls.Charts.SpeedChart;

public class YAxisConfigurator(ICartesianAxis yAxis)
{
	private static readonly double[] __PossibleSteps = [1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000];

	private readonly ICartesianAxis __YAxis = yAxis;

	public void ConfigureYAxis(List<SpeedGraphDevice> deviceList, SpeedGraphMode mode)
	{
		var maxVision = deviceList.Select(it =>
			mode == SpeedGraphMode.FullScreen ? it.AllPoints.Max(x => x.Y) : it.ZoomPoints.Max(x => x.Y)
		).Max();
		
		if (maxVision is not null)
		{
			// Example: a top of 12 gives a step of 4, rounded up to 5, so the separators run from
			// 30 down to 5 and the limit is 14.4. With no points the max is null and the limit is
			// cleared.
			var separatorStep = maxVision.Value / 3;
			var trimmedSeparatorStep = __PossibleSteps.FirstOrDefault(s => s >= separatorStep);
			var seps = new List<double>() { trimmedSeparatorStep * 6, trimmedSeparatorStep * 5, trimmedSeparatorStep * 4, trimmedSeparatorStep * 3, trimmedSeparatorStep * 2, trimmedSeparatorStep};
			__YAxis.CustomSeparators = seps;
		}
		
		__YAxis.MaxLimit = maxVision is null ? null : maxVision.Value * 1.2;
	}
}
