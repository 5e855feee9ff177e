/*
 * Avalonia user control whose constructor only loads its XAML-defined content; it adds no behavior
 * of its own.
 */
using Avalonia.Controls;

namespace SelmeZa.UI.Controls.Banners;

public partial class ProcessCompletedBanner : UserControl
{
    public ProcessCompletedBanner()
    {
        InitializeComponent();
    }
}
