/*
 * Code-behind for an Avalonia view whose layout is defined in its paired XAML; building it only
 * loads that markup.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Interactivity;

using SelmeZa.Common.Properties;
using SelmeZa.UI.Controls.Pagination;
using SelmeZa.UI.Models.Dashboard;
using SelmeZa.UI.Views.Base;


namespace SelmeZa.UI.Views.Dashboard.Widgets.Maximized;
public partial class DonePanelMaximizedView : ViewBase
{
    public DonePanelMaximizedView()
    {
        // Builds the controls from the XAML, so it must run before any named control in this view
        // is used.
        InitializeComponent();
    }
}
