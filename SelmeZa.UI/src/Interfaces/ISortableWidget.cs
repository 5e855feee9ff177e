using Avalonia.Collections;

namespace SelmeZa.UI.Interfaces;

/// <summary>
/// Marker when the widget has DataGrid control
/// </summary>
public interface ISortableWidget
{
    /// <summary>
    /// Current DataGrid sort, so it can be saved and restored.
    /// </summary>
    DataGridSortDescription SortBy  { get; set; }
}
