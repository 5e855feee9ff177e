/*
 * Keeps one list's drive tiles in drive order, together with layout and empty-list flags for the
 * view. AddBox and RemoveBox are the paths that change DeviceBoxes.
 */
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.Domain.Entities;

namespace SelmeZa.UI.Controls;

/// <summary>
/// The drive tiles of one list (source or target) of the selection screens.
/// </summary>
public partial class DeviceListViewModel
{
    [ObservableProperty] private int __ColumnsNumber = 1;
    [ObservableProperty] private bool __IsColumnNumberModifiable = true;
    [ObservableProperty] private bool __CustomBoxHandling;
    [ObservableProperty] private string __NoTargetsExplanation;
    [ObservableProperty] private bool __ShowNoTargetsExplanation;
    [ObservableProperty] private bool __IsVisible = true;

    public ObservableCollection<DeviceBox.DeviceBox> DeviceBoxes { get; } = [];

    /// <summary>
    /// Inserts the tile at the drive's position in the observed order.
    /// </summary>
    public void AddBox(DeviceBox.DeviceBox box, ConcurrentDictionary<DeviceInfo, int> order)
    {
        // Drives missing from the order map count as int.MaxValue, so their tiles go to the end.
        int OrderOf(DeviceBox.DeviceBox it) => order.TryGetValue(it.DeviceInfo, out var position) ? position : int.MaxValue;

        var position = OrderOf(box);
        // The scan passes every tile whose position is less than or equal to the new one, so ties
        // keep arrival order. For example, positions 0,2,5 with a new 2 give index 2.
        var index = 0;
        while (index < DeviceBoxes.Count && OrderOf(DeviceBoxes[index]) <= position) index++;
        DeviceBoxes.Insert(index, box);
    }

    public void RemoveBox(Func<DeviceBox.DeviceBox, bool> match, Action<DeviceBox.DeviceBox> clear)
    {
        // ToList copies the matches first, so removing tiles does not change the sequence being
        // iterated. Each tile is cleared before it is removed.
        foreach (var box in DeviceBoxes.Where(match).ToList())
        {
            clear(box);
            DeviceBoxes.Remove(box);
        }
    }
}
