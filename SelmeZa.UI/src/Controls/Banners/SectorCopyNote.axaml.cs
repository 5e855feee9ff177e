/*
 * Avalonia user control that holds no logic and only loads its XAML layout when constructed.
 */
using Avalonia.Controls;

namespace SelmeZa.UI.Controls.Banners;

public partial class SectorCopyNote : UserControl
{
    public SectorCopyNote()
    {
        InitializeComponent();
    }
}
