using System.Collections.Generic;

namespace SelmeZa.UI.Controls.OverwritePasses;

public static class PassDropTarget
{
    /// Index the dragged pass will hold once dropped, computed from on-screen row centers. The drop is
    /// where the pass is released, so the insertion point is the dragged row's own position rather than
    /// the row it happens to be hovering over.
    public static int IndexOf(IReadOnlyList<double> rowCenters, int draggedIndex, double draggedCenter)
    {
        // Counts the other rows whose centers lie above the dragged row's center: with centers 10,
        // 30, 50, dragged index 0 at 40 gives 1.
        var index = 0;
        for (var i = 0; i < rowCenters.Count; i++)
        {
            if (i != draggedIndex && rowCenters[i] < draggedCenter)
            {
                index++;
            }
        }

        return index;
    }
}
