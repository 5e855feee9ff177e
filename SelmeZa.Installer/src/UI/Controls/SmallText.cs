using Avalonia.Controls;

namespace SelmeZa.UI.Controls
{
    /// <summary>
    /// Represents a custom TextBlock control.
    /// </summary>
    public class SmallText : TextBlock
    {
    }
}
