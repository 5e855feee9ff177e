using Avalonia.Controls;

namespace SelmeZa.UI.Controls.DeviceBox;

/// <summary>
/// A drive tile of the source/target selection on the Clone, Restore and Erase screens. The main
/// window passes keyboard focus from it to the side menu. Its members come with those screens.
/// </summary>
public partial class DeviceBox : UserControl
{
}
