using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;

namespace SelmeZa.UI.Services;

/// <summary>
/// Depth-first search that returns the first DataGridRowsPresenter met in visual-child order, or
/// null for a null element or when none exists.
/// </summary>
public class UIHelper
{
    /// <summary>
    /// Helper function to find the DataGridRowsPresenter in the visual tree.
    /// </summary>
    /// <param name="element"></param>
    /// <returns>
    /// If found => DataGridRowsPresenter,
    /// otherwise => null.
    /// </returns>
    public DataGridRowsPresenter FindDataGridRowsPresenter(Visual element)
    {
        if (element is null) return null;

        var children = element.GetVisualChildren();

        foreach (var child in children)
        {
            if (child is DataGridRowsPresenter presenter) return presenter;

            // Recurses into a child's subtree before moving to its next sibling.
            var result = FindDataGridRowsPresenter(child);
            if (result is not null) return result;
        }

        return null;
    }
}
