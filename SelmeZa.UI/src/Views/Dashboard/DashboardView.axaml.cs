/*
 * Code-behind for the dashboard view, whose layout comes from its paired markup; the constructor's
 * only work is loading that markup.
 */
using System.Diagnostics.CodeAnalysis;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Styling;
using Avalonia.Markup.Xaml;

using SelmeZa.Common.Properties;
using SelmeZa.UI.Controls;
using SelmeZa.UI.Controls.DashBoard;
using SelmeZa.UI.Controls.TextBlocks;
using SelmeZa.UI.Controls.Widgets;
using SelmeZa.UI.Converters;
using SelmeZa.UI.Models.Dashboard;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views.Dashboard;

public partial class DashboardView : ViewBase
{
    /// <summary>
    /// InitializeComponent builds the controls declared in the markup; without it the view would
    /// show nothing.
    /// </summary>
    public DashboardView()
        => InitializeComponent();
}
