/*
 * A TextBlock subclass that adds no members of its own.
 */
using Avalonia.Controls;
using Avalonia.Media;

namespace SelmeZa.UI.Controls
{
    public class Header : TextBlock
    {
    }
}
