/*
 * Names the two dashboard layouts, which are used as keys for saved panel states.
 */
namespace SelmeZa.UI.ApplicationStates;

public enum DashboardWidgetState
{
    Dashboard,
    DrivesMaximized,
}
