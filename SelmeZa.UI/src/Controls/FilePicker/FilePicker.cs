using Avalonia.Controls;

namespace SelmeZa.UI.Controls.FilePicker;

/// <summary>
/// The file box of the Backup and Restore screens. The main window passes keyboard focus from it
/// to the side menu. Its members come with those screens.
/// </summary>
public partial class FilePicker : UserControl
{
}
