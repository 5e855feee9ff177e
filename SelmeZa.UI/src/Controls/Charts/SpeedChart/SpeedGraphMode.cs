/*
 * Two display modes for the speed chart: full screen or zoomed.
 */
namespace SelmeZa.UI.Controls.Charts.SpeedChart;

public enum SpeedGraphMode
{
    FullScreen,
    ZoomScreen
}
