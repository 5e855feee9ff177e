using Avalonia.Controls;

namespace SelmeZa.UI.Controls.Widgets;

/// <summary>
/// The dashboard's list of connected drives: bus, model and size of each; it binds the drive
/// widget's ExtendedDeviceInfos.
/// </summary>
public partial class DeviceWidget : UserControl
{
    public DeviceWidget()
    {
        InitializeComponent();
    }
}
