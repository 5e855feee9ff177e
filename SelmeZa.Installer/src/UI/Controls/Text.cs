using Avalonia.Controls;
using Avalonia.Media;

namespace SelmeZa.UI.Controls
{
    /// <summary>
    /// Represents a custom TextBlock control.
    /// </summary>
    public class Text : TextBlock
    {
    }
}
