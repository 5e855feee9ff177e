/*
 * Internal dashboard layouts: the default, or one of three maximized panels.
 */
namespace SelmeZa.UI.Models.Dashboard;

internal enum DashboardViewEnum
{
    Default,
    ProgressMaximized,
    DrivesMaximized,
    DoneMaximized
}
