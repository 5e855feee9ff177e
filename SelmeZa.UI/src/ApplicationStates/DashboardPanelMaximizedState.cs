using Avalonia.Collections;

namespace SelmeZa.UI.ApplicationStates;

/// <summary>
/// The page and sort a maximized dashboard panel returns to.
/// </summary>
public record DashboardPanelMaximizedState(int SelectedPage, DataGridSortDescription? SortBy);
