/*
 * Enumerates the three dashboard panels that can be shown maximized.
 */
namespace SelmeZa.UI.ApplicationStates;

public enum DashboardWidgetState
{
    ProgressPanelMaximized,
    DonePanelMaximized,
    DevicePanelMaximized
}
