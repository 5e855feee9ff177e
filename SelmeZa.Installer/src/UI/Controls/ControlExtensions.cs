/*
 * Depth-first, pre-order search of the logical tree that returns the first element of type T
 * carrying the given name, or null.
 */
using Avalonia;
using Avalonia.LogicalTree;

namespace SelmeZa.UI.Controls
{
    public static class ControlExtensions
    {
        public static T? FindChildByName<T>(this StyledElement parent, string name) where T : StyledElement
        {
            if (parent == null)
                return null;

            // A node of type T with another name is not returned, but its children are still
            // searched.
            if (parent is T matchingControl && matchingControl.Name == name)
                return matchingControl;

            foreach (var child in parent.GetLogicalChildren())
            {
                if (child is StyledElement element)
                {
                    var result = element.FindChildByName<T>(name);
                    if (result != null)
                        return result;
                }
            }

            return null;
        }
    }
}
