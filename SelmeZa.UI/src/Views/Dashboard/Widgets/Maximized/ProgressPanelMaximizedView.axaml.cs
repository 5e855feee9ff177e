/*
 * Avalonia view deriving from ViewBase whose construction only loads its markup-defined content.
 */
using Avalonia.Controls;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views.Dashboard.Widgets.Maximized;

public partial class ProgressPanelMaximizedView : ViewBase
{
    public ProgressPanelMaximizedView()
    {
        // Builds the controls declared in the paired markup file.
        InitializeComponent();
    }
}
