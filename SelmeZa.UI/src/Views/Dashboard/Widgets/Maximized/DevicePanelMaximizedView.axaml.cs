/*
 * Avalonia code-behind for a dashboard view built on the shared view base.
 */
using Avalonia;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views.Dashboard.Widgets.Maximized;

public partial class DevicePanelMaximizedView : ViewBase
{
    public DevicePanelMaximizedView()
    {
        // Loads the layout declared in this view's markup.
        InitializeComponent();
    }
}
