namespace SelmeZa.UI.Controls.Charts.SpeedChart;

/// <summary>
/// X-axis limits of the speed graph in bytes, with the step between labels.
/// </summary>
public record SpeedGraphLimits(long Start, long End, long Step);
